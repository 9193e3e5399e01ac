using Newtonsoft.Json.Linq;

using common;
using module.login;
namespace module.login {
	public class LoginModuleCammand{

		public const int ROLE_LOGIN=1001;
		public const int MACHINE_LOGIN=1002;
		public const int SECRET_LOGIN=1003;

        public const int HEART = 1098;

        public const int ERROR_MSG = 1099;
	}
}
