// Stand-in for the DeltaDNA SDK's DDNA analytics component: RecordEvent writes each event (name and
// parameters) to the log; Upload sends nothing (it logs how many were recorded since the last
// upload). It needs no collect server, so it is ready as soon as it exists.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA : Singleton<DDNA>
	{
		private int recordedCount;
		private int uploadedCount;

		/// <summary>The application's version, sent with the events.</summary>
		public string ClientVersion { get; private set; }

		public bool IsInitialised { get; private set; }

		/// <summary>Never true: nothing is sent.</summary>
		public bool IsUploading { get { return false; } }

		private void Awake()
		{
			ClientVersion = Application.version;
			IsInitialised = true;
		}

		public void RecordEvent(string eventName, EventBuilder eventParams)
		{
			RecordEvent(eventName, eventParams == null ? new Dictionary<string, object>() : eventParams.ToDictionary());
		}

		public void RecordEvent(string eventName, Dictionary<string, object> eventParams)
		{
			Dictionary<string, object> copy = new Dictionary<string, object>(eventParams ?? new Dictionary<string, object>());
			recordedCount++;
			Debug.Log("[DDNA] event " + eventName + " " + MiniJSON.Json.Serialize(copy));
		}

		/// <summary>Sends nothing; logs how many events were recorded since the last call.</summary>
		public void Upload()
		{
			Debug.Log("[DDNA] upload: " + (recordedCount - uploadedCount) + " new events recorded, nothing sent");
			uploadedCount = recordedCount;
		}
	}
}
