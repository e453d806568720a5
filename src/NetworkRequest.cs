using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One call to the game server. A request is built with its path, its form fields (none makes it
/// a GET, any makes it a POST), its silent flag and its callback, then handed to
/// NetworkManager.BeginNetworkRequest, which puts it into the one network queue through
/// SendRequest. The reply comes back to OnResponse. A subclass sets the fields in its constructor
/// and ends it with Enqueue; the plain class serves requests whose path the caller builds.
/// </summary>
internal class NetworkRequest
{
	/// <summary>The path on the game server, e.g. "/buildings/&lt;playerId&gt;".</summary>
	internal string Endpoint;

	/// <summary>The form fields; null sends a GET.</summary>
	internal Hashtable Parameters;

	/// <summary>Passed on as the queue's no-pause flag.</summary>
	internal bool Silent;

	/// <summary>Queue priority; a higher number goes first.</summary>
	internal int Priority;

	/// <summary>Gets the reply.</summary>
	internal Action<string> Callback;

	private List<string> protectedParameters;

	protected NetworkRequest()
	{
	}

	internal NetworkRequest(string endpoint, Hashtable parameters = null, Action<string> callback = null, bool silent = false, int priority = 0)
	{
		Endpoint = endpoint;
		Parameters = parameters;
		Silent = silent;
		Priority = priority;
		Callback += callback;
		Enqueue();
	}

	/// <summary>
	/// Marks a form field whose value must not sit in memory as plain text while the request
	/// waits: Enqueue keeps it obscured until the form is built.
	/// </summary>
	protected void ProtectParameter(string name)
	{
		if (protectedParameters == null)
		{
			protectedParameters = new List<string>();
		}
		if (!protectedParameters.Contains(name))
		{
			protectedParameters.Add(name);
		}
	}

	/// <summary>
	/// Makes the request ready for the queue once every field is set: the protected fields are
	/// held obscured (the form is built from their text when the request goes out).
	/// </summary>
	protected void Enqueue()
	{
		if (protectedParameters == null || Parameters == null)
		{
			return;
		}
		for (int i = 0; i < protectedParameters.Count; i++)
		{
			string name = protectedParameters[i];
			string value = Parameters[name] as string;
			if (value != null)
			{
				Parameters[name] = (ObscuredString)value;
			}
		}
	}

	/// <summary>Puts the request into NetworkManager's queue and returns its id (-1 when none).</summary>
	internal virtual int SendRequest()
	{
		return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new Action<string>(OnReply), Silent, false, Priority, false);
	}

	private void OnReply(string response)
	{
		OnResponse(response);
		if (Callback != null)
		{
			Callback(response);
		}
	}

	/// <summary>Every reply passes here first. The base has nothing of its own to do with it.</summary>
	protected virtual void OnResponse(string response)
	{
	}
}
