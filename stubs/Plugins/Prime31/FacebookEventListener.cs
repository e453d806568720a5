// Stand-in for Prime31's FacebookEventListener sample component: while enabled, it writes the
// Facebook plug-in's events to the log.
using UnityEngine;

namespace Prime31
{
	public class FacebookEventListener : MonoBehaviour
	{
		private void OnEnable()
		{
			FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
			FacebookManager.loginFailedEvent += loginFailedEvent;
			FacebookManager.shareDialogSucceededEvent += shareDialogSucceededEvent;
			FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
		}

		private void OnDisable()
		{
			FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
			FacebookManager.loginFailedEvent -= loginFailedEvent;
			FacebookManager.shareDialogSucceededEvent -= shareDialogSucceededEvent;
			FacebookManager.shareDialogFailedEvent -= shareDialogFailedEvent;
		}

		private void sessionOpenedEvent()
		{
			Debug.Log("Successfully logged in to Facebook");
		}

		private void loginFailedEvent(P31Error error)
		{
			Debug.Log("Facebook login failed: " + error);
		}

		private void shareDialogSucceededEvent(string result)
		{
			Debug.Log("shareDialogSucceededEvent: " + result);
		}

		private void shareDialogFailedEvent(P31Error error)
		{
			Debug.Log("shareDialogFailedEvent: " + error);
		}
	}
}
