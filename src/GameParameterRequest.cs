/*
 * Looks up a named game parameter. It answers from LocalGame.gameParameters when useLocal is set
 * and the name is present there, and otherwise asks the server at "/misc/{name}". Both routes end
 * in OnResponse, which forwards the reply text to the callback.
 */
using System;

internal sealed class GameParameterRequest : NetworkRequest
{
	private bool useLocalValue = true;

	private string parameterName = string.Empty;

	internal GameParameterRequest(string name, Action<string> callback = null, bool useLocal = true)
	{
		this.Endpoint = "/misc/" + name;
		this.Parameters = null;
		this.Silent = false;
		this.parameterName = name;
		this.useLocalValue = useLocal;
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		if (this.useLocalValue)
		{
			if (LocalGame.gameParameters != null)
			{
				bool flag = LocalGame.gameParameters.HasField(this.parameterName);
				if (flag)
				{
					// Answers at once from the local copy and returns -1 instead of the value from
					// BeginNetworkRequest.
					this.RespondWithLocalValue();
					int result = -1;

					return result;
				}
			}
		}
		return NetworkManager.Instance.BeginNetworkRequest(this.Endpoint, this.Parameters, new Action<string>(this.OnResponse), this.Silent, false, -1, false);
	}

	private void RespondWithLocalValue()
	{
		// Checked again here because this may run apart from SendRequest; a missing name yields a JSON
		// null value.
		string name = this.parameterName;
		JSONObject jsonobject;
		if (LocalGame.gameParameters != null && LocalGame.gameParameters.HasField(name))
		{
			jsonobject = LocalGame.gameParameters.GetField(name);
		}
		else
		{
			UnityEngine.Debug.LogError("LocalGame.GetGameParameterValue NO PARAMETER " + name);
			jsonobject = new JSONObject(JSONObject.Type.NULL);
		}
		// Wraps the value as a key/value object. For example, name "speed" with local value 5
		// gives {"key":"speed", "value": 5}.
		string[] array = new string[5];
		array[0] = "{\"key\":\"";
		array[1] = this.parameterName;
		array[2] = "\", \"value\": ";
		array[3] = jsonobject.Print(false);
		array[4] = "}";
		this.OnResponse(string.Concat(array));
	}

	protected override void OnResponse(string response)
	{
		base.OnResponse(response);
		if (this.Callback != null)
		{
			this.Callback(response);
		}
	}
}
