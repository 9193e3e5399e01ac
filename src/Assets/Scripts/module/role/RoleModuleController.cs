/*
 * Holds numeric command codes for the role module and a lazily created controller registered under
 * ModuleType.ROLE, whose init does nothing.
 */
using common;
using DG.Tweening;


namespace module.role {
	public class RoleModuleCammand{
	public const int PUSH_ROLE_ASSETS = 1101;
	public const int BUY_FISH=1102;
	public const int MACHINE_HIT = 1103;
	public const int PUSH_FISH=1104;
	public const int CHARGE=1105;
	public const int GET_FISH_LIST =1106;
	public const int GET_REWARD_LIST =1107;
	public const int GET_EXCHANGE_LIST =1108;
	public const int GET_ITEM_LIST = 1109;
	public const int CLIENT_ERROR_LOG = 1197;
}

public class RoleModuleController : ModuleBase{

	private static RoleModuleController instance=null;

	public RoleModuleController():base(ModuleType.ROLE){

	}

	/// <summary>
	/// Creates the instance on the first call and returns that same object on every later call.
	/// </summary>
	public static RoleModuleController getInstance(){
		if (instance == null) {
			instance = new RoleModuleController();
		}
		return instance;
	}

	protected override void init(){

	   }
    }
}
