/*
 * Holds a smartphone login result: an integer error and a nested Data struct of string fields.
 */
namespace TORVATRA.Unity
{

	public struct AuthLoginSmartPhoneResult
	{
		public int error;
		public struct Data
		{
			public string memberId;
			public string uniqueId;
			public string secureId;
			public string autoLoginToken;
			public string sendMailFlg;
			public string loginDevice;
			public string appToken;
			public string url;
			public string grade;
		}
		public AuthLoginSmartPhoneResult.Data data;
	}

}
