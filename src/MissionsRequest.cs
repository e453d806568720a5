using Communication;
using System;
using System.Collections;

internal sealed class MissionsRequest : NetworkRequest
{
	/// <summary>
	/// missionPath is appended unchanged and may contain further segments; the parameters are
	/// passed through unmodified.
	/// </summary>
	internal MissionsRequest(string missionPath, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		this.za = "/missions/" + missionPath;
		this.zb = parameters;
		this.zc = flag;
		this.__n094f0877c8093ea9ccff3c20("data");
		this.zf += callback;
		this.zh();
	}

	internal override int Fetch()
	{
		return NetworkManager.Instance.igq(this.za, this.zb, new Action<string>(this.OnResponse), this.zc, false, 0, false);
	}

	protected override void OnResponse(string response)
	{
		base.OnResponse(response);
		if (this.zf != null)
		{
			this.zf(response);
		}
	}
}
