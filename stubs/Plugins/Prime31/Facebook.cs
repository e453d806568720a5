// Stand-in for Prime31's Facebook plug-in (FacebookCombo, FacebookAndroid, FacebookManager, the
// Facebook Graph helper and its result types). Sign-in is not available, so the session stays
// logged out: login and the share dialog fail through their FacebookManager events, and Graph
// requests answer with a "not logged in" error. Answers arrive on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum FacebookSessionLoginBehavior
	{
		SSOWithFallback,
		SSOOnly,
	}

	public class FacebookMeResult
	{
		public string id;
	}

	public class FacebookFriend
	{
		public string id;
	}

	public class FacebookFriendsResult
	{
		public List<FacebookFriend> data = new List<FacebookFriend>();
	}

	/// <summary>The events through which the Facebook plug-in answers.</summary>
	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> shareDialogSucceededEvent;
		public static event Action<P31Error> shareDialogFailedEvent;

		internal static void RaiseLoginFailed(P31Error error)
		{
			if (loginFailedEvent != null) loginFailedEvent(error);
		}

		internal static void RaiseShareDialogFailed(P31Error error)
		{
			if (shareDialogFailedEvent != null) shareDialogFailedEvent(error);
		}
	}

	public static class FacebookAndroid
	{
		internal static FacebookSessionLoginBehavior loginBehavior = FacebookSessionLoginBehavior.SSOWithFallback;

		public static void setSessionLoginBehavior(FacebookSessionLoginBehavior loginBehavior)
		{
			FacebookAndroid.loginBehavior = loginBehavior;
		}
	}

	public static class FacebookCombo
	{
		internal const string Domain = "com.facebook.sdk";
		internal const string NotLoggedIn = "The user is not logged in: Facebook sign-in is not available";
		private static bool initialized;

		public static void init()
		{
			initialized = true;
		}

		/// <summary>Always false: the session stays logged out.</summary>
		public static bool isSessionValid()
		{
			return false;
		}

		/// <summary>Fails through FacebookManager.loginFailedEvent.</summary>
		public static void login()
		{
			string message = initialized ? NotLoggedIn : "Facebook was not initialized";
			Debug.Log("[Facebook] login: " + message + " (" + FacebookAndroid.loginBehavior + ")");
			P31Dispatcher.Later(() => FacebookManager.RaiseLoginFailed(new P31Error(message, Domain, 2)));
		}

		/// <summary>Fails through FacebookManager.shareDialogFailedEvent; nothing is shared.</summary>
		public static void showFacebookShareDialog(Dictionary<string, object> parameters)
		{
			Debug.Log("[Facebook] share dialog (" + (parameters == null ? 0 : parameters.Count) + " parameters): " + NotLoggedIn);
			P31Dispatcher.Later(() => FacebookManager.RaiseShareDialogFailed(new P31Error(NotLoggedIn, Domain, 2)));
		}

		/// <summary>Shows nothing: no invite can be sent without a session.</summary>
		public static void showAppInviteDialog(string appLinkUrl, string previewImageUrl)
		{
			Debug.Log("[Facebook] app invite " + appLinkUrl + ": " + NotLoggedIn);
		}
	}

	/// <summary>The Graph helper; every request answers with the "not logged in" error.</summary>
	public class Facebook
	{
		private static Facebook _instance;

		public static Facebook instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Facebook();
				}
				return _instance;
			}
		}

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			P31Dispatcher.Later(() =>
			{
				if (completionHandler != null) completionHandler(FacebookCombo.NotLoggedIn, null);
			});
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			P31Dispatcher.Later(() =>
			{
				if (completionHandler != null) completionHandler(FacebookCombo.NotLoggedIn, null);
			});
		}

		/// <summary>Hands over null: no profile image can be fetched.</summary>
		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
		{
			P31Dispatcher.Later(() =>
			{
				if (completionHandler != null) completionHandler(null);
			});
		}
	}
}
