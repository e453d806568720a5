// Stand-in for the DeltaDNA SDK's DDNA analytics component: RecordEvent keeps each event (name and
// parameters) in memory and writes it to the log; Upload sends nothing. It needs no collect
// server, so it is ready as soon as it exists.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	public class DDNA : Singleton<DDNA>
	{
		private readonly List<KeyValuePair<string, Dictionary<string, object>>> recordedEvents =
			new List<KeyValuePair<string, Dictionary<string, object>>>();
		private int uploadedCount;

		/// <summary>The application's version, sent with the events.</summary>
		public string ClientVersion { get; private set; }

		public bool IsInitialised { get; private set; }

		/// <summary>Never true: nothing is sent.</summary>
		public bool IsUploading { get { return false; } }

		/// <summary>Every event recorded so far, oldest first.</summary>
		public IList<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents
		{
			get { return recordedEvents.AsReadOnly(); }
		}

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
			recordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, copy));
			Debug.Log("[DDNA] event " + eventName + " " + MiniJSON.Json.Serialize(copy));
		}

		/// <summary>Sends nothing; logs how many events were recorded since the last call.</summary>
		public void Upload()
		{
			Debug.Log("[DDNA] upload: " + (recordedEvents.Count - uploadedCount) + " new events kept, nothing sent");
			uploadedCount = recordedEvents.Count;
		}
	}
}
