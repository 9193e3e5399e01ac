/*
 * Answers login-module server pushes. When initialized, it subscribes to heartbeat and error
 * notifications, replies to each heartbeat with a heartbeat message, and passes pushed error codes
 * to ErrorCodeUtil.
 */
using Newtonsoft.Json.Linq;

using common;
using module.login;
using proto;
namespace module.login {
	public class LoginModuleCammand{

		public const int ROLE_LOGIN=1001;
		public const int MACHINE_LOGIN=1002;
		public const int SECRET_LOGIN=1003;

        public const int HEART = 1098;

        public const int ERROR_MSG = 1099;
	}

	public class LoginModuleController : ModuleBase{

		private static LoginModuleController instance=null;

		public LoginModuleController():base(ModuleType.LOGIN){

		}

		/// <summary>
		/// Creates the shared instance on the first call and returns that same object afterwards.
		/// </summary>
		public static LoginModuleController getInstance(){
			if (instance == null) {
				instance = new LoginModuleController();
			}
			return instance;
		}

		protected override void init(){
			// Notification names are the command numbers as strings, so HEART registers under
			// "1098".
			NotificationManager.getInstance().registNotification(LoginModuleCammand.HEART.ToString(), heartHandler);
			NotificationManager.getInstance().registNotification(LoginModuleCammand.ERROR_MSG.ToString(), errorHandler);
		}

		// 服务端心跳,回应
		private void heartHandler(Notification note){
			send(LoginModuleCammand.HEART, new m_1098_tos());
		}

		// 服务端推送的错误码
		private void errorHandler(Notification note){
			// The cast requires note.data to be an m_1099_toc.
			ErrorCodeUtil.errorCall(note.cmd, (int)((m_1099_toc)note.data).error_code);
		}
	}
}
