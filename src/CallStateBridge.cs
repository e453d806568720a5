/*
 * Silences game audio during phone calls on Android. Start hands this GameObject's name and the
 * method name OnCallStateChange to a Java class so it can send back call-state strings. "OFFHOOK"
 * or "RINGING" mutes the game and any other string unmutes it. Update mutes again every frame
 * while a call is active.
 */
using UnityEngine;

public class CallStateBridge : MonoBehaviour {

	bool m_isInCall = false;
	AndroidJavaObject m_callStateBridgeAndroid = null;
	
	// Use this for initialization
	private void Start () {
		// Attaches this thread to the JVM before it makes any JNI call.
		AndroidJNI.AttachCurrentThread();
		this.m_callStateBridgeAndroid = new AndroidJavaClass("com.ri.raidsofglory.CallStatusBridge");
		// The callback is addressed by the object name as it was when Start ran.
		this.m_callStateBridgeAndroid.CallStatic("setCallBack", base.gameObject.name, "OnCallStateChange");
	}
	
	public void OnCallStateChange(string state)
	{
		Debug.LogError("OnCallStateChange() " + state);
		switch (state)
		{
		case "OFFHOOK":
		case "RINGING":
			{
				m_isInCall = true;
				MuteGameSound();
			}
			break;
		default:
			{
				m_isInCall = false;
				UnmuteGameSound();
			}
			break;
		}
	}
	
	private void Update()
	{
		if (m_isInCall)
		{
			// Runs every frame, so any other code that turns sound back on during a call is
			// overridden.
			MuteGameSound();
		}
	}
	
	private void MuteGameSound()
	{
		AudioManager.sharedInstance.muteAllSound = true;
		if (MusicManager.OnPhoneStateChanged != null)
		{
			MusicManager.OnPhoneStateChanged(true);
		}
		AudioListener.pause = true;
	}

	private void UnmuteGameSound()
	{
		AudioManager.sharedInstance.muteAllSound = false;
		if (MusicManager.OnPhoneStateChanged != null)
		{
			MusicManager.OnPhoneStateChanged(false);
		}
		AudioListener.pause = false;
	}
	
	public int CheckCallStatus()
	{
		// Returns 0 when Start has not yet created the Java bridge.
		if (this.m_callStateBridgeAndroid == null)
		{
			return 0;
		}
		return this.m_callStateBridgeAndroid.CallStatic<int>("getCallStatus", new object[0]);
	}
}
