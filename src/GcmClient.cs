/*
 * Wraps a Java GCM client object, created once, and forwards register and unregister calls to it
 * by method name; it runs on Android only.
 */
using UnityEngine;

internal sealed class GcmClient {
    private UnityEngine.AndroidJavaObject client;
    public GcmClient() {
        client = new UnityEngine.AndroidJavaObject("com.deltadna.android.sdk.gcm.GcmClient", new object[0]);
    }
    public void Register(string senderId) {
        client.Call("register", new object[] { senderId });
    }
    public void Unregister() {
        client.Call("unregister", new object[0]);
    }
}
