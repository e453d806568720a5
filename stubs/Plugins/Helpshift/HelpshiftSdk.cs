// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): keeps what it is given
// (installed, SDK language, push device token) and shows nothing.
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk instance;

		public bool Installed { get; private set; }
		public string SdkLanguage { get; private set; }
		public string DeviceToken { get; private set; }

		private HelpshiftSdk()
		{
		}

		public static HelpshiftSdk getInstance()
		{
			if (instance == null)
			{
				instance = new HelpshiftSdk();
			}
			return instance;
		}

		public void install()
		{
			Installed = true;
			Debug.Log("[Helpshift] installed");
		}

		public void setSDKLanguage(string locale)
		{
			SdkLanguage = locale;
		}

		public void registerDeviceToken(string deviceToken)
		{
			DeviceToken = deviceToken;
		}
	}
}
