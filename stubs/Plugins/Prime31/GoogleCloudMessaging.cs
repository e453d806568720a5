// Stand-in for Prime31's Google Cloud Messaging plug-in: there is no push service, so register
// fails through GoogleCloudMessagingManager.registrationFailedEvent (on a later frame) and no
// registration id is ever handed out.
using System;
using UnityEngine;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;

		internal static void RaiseRegistrationFailed(string error)
		{
			if (registrationFailedEvent != null) registrationFailedEvent(error);
		}
	}

	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
			Debug.Log("[GCM] register for sender " + gcmSenderId + ": SERVICE_NOT_AVAILABLE");
			P31Dispatcher.Later(() => GoogleCloudMessagingManager.RaiseRegistrationFailed("SERVICE_NOT_AVAILABLE"));
		}
	}
}
