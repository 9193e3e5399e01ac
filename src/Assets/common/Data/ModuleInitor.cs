/*
 * Calls getInstance on the login and then the role module controllers.
 */
using module.login;
using module.role;


public class ModuleInitor{

    public static void init()
    {
        LoginModuleController.getInstance();
        RoleModuleController.getInstance();
    }
}
