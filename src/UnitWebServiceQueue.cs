/*
 * Each of the three request classes fills in Endpoint, Parameters, Silent and Callback in its
 * constructor and then enqueues itself. SendRequest hands these to NetworkManager with a timeout
 * set per class. OnResponse runs the base handling before calling the caller's callback.
 */
using System.Collections;
using System;
using UnityEngine;

using JsonObject = System.Collections.Hashtable;


/// <summary>
/// 여러 유닛을 수정하는 기능을 가진 웹통신
/// </summary>
internal sealed class MultiUnitRequest : NetworkRequest
{
	internal MultiUnitRequest(string unitIds, Hashtable data, Action<string> complete = null, bool isCheaterSend = false)
	{
		Endpoint = $"/units/{unitIds}/multiple";

		Parameters = data;
		Silent = isCheaterSend;
		ProtectParameter("data");

		// A null callback leaves Callback null, which OnResponse checks before invoking.
		Callback += complete;
		// Enqueue comes last so every field is already set when the request joins the queue.
		Enqueue();
	}

	internal override int SendRequest()
	{
		// The timeout here is 2000 ms, matching the 1000 = 1s scale noted in DailyMissionRequest.
		return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 2000, false);
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (Callback != null)
            Callback(response);
    }
}

/// <summary>
/// 일일 미션 기능을 가진 웹통신
/// </summary>
internal sealed class DailyMissionRequest : NetworkRequest
{
	internal DailyMissionRequest(string type, Action<string> complete = null, bool isCheaterSend = false)
	{
		Endpoint = $"/userDailyMission/{type}";

		Parameters = null;
		Silent = isCheaterSend;

		Callback += complete;
		Enqueue();
	}

	internal override int SendRequest()
	{
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 1000 * 120, false); 
								//1000 = 1s = 1초, 120000 = 120초
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (Callback != null)
            Callback(response);
    }
}

/// <summary>
/// 플레이어 업데이트 기능을 가진 웹통신
/// </summary>
internal sealed class PlayerRequest2 : NetworkRequest
{
	internal PlayerRequest2(string plrId, Hashtable data = null, Action<string> complete = null, bool isCheaterSend = false)
    {
		Endpoint = $"/player/{plrId}";

		// A null data argument is replaced with a new table so Add can run. A supplied table is
		// changed in place, and Hashtable.Add throws if it already holds a "plrId" key.
		Parameters = data ?? new Hashtable();
		Parameters.Add("plrId", plrId);

		Silent = isCheaterSend;
		ProtectParameter("data");

		Callback += complete;
		Enqueue();
    }

	internal override int SendRequest()
	{
		// At 1000 ms this is the shortest timeout of the three requests.
		return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, OnResponse, Silent, false, 1000, false);
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (Callback != null)
            Callback(response);
    }
}
