// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk): keeps whether it was installed
// (the SDK language and push device token it is given are not kept) and shows nothing.
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk instance;

		public bool Installed { get; private set; }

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
		}

		public void registerDeviceToken(string deviceToken)
		{
		}
	}
}
