using System.Collections;
using System;
using P31RestKit;
using UnityEngine;

using JsonObject = System.Collections.Hashtable;


/// <summary>
/// 여러 유닛을 수정하는 기능을 가진 웹통신
/// </summary>
internal sealed class MultiUnitRequest : NetworkRequest
{
	internal MultiUnitRequest(string unitIds, Hashtable data, Action<string> complete = null, bool isCheaterSend = false)
	{
		Url = $"/units/{unitIds}/multiple";

		PostData = data;
		IsSendCheater = isCheaterSend;
		IsCheaterKey = "data";

		// A null callback leaves OnCompleted null, which OnResponse checks before invoking.
		OnCompleted += complete;
		Init();
	}

	internal override int Send()
	{
		return NetworkManager.Instance.Send(Url, PostData, OnResponse, IsSendCheater, false, 2000, false);
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (OnCompleted != null)
            OnCompleted(response);
    }
}

/// <summary>
/// 일일 미션 기능을 가진 웹통신
/// </summary>
internal sealed class DailyMissionRequest : NetworkRequest
{
	internal DailyMissionRequest(string type, Action<string> complete = null, bool isCheaterSend = false)
	{
		Url = $"/userDailyMission/{type}";

		PostData = null;
		IsSendCheater = isCheaterSend;

		OnCompleted += complete;
		Init();
	}

	internal override int Send()
	{
        // Timeout 120000 is two minutes per the note below, far longer than the 2000 and 1000 the
        // other requests here use.
        return NetworkManager.Instance.Send(Url, PostData, OnResponse, IsSendCheater, false, 1000 * 120, false); 
								//1000 = 1s = 1초, 120000 = 120초
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (OnCompleted != null)
            OnCompleted(response);
    }
}

/// <summary>
/// 플레이어 업데이트 기능을 가진 웹통신
/// </summary>
internal sealed class PlayerRequest2 : NetworkRequest
{
	internal PlayerRequest2(string plrId, Hashtable data = null, Action<string> complete = null, bool isCheaterSend = false)
    {
		Url = $"/player/{plrId}";

		// The caller's table is used and changed in place, not copied; Hashtable.Add throws if it
		// already holds "plrId".
		PostData = data ?? new Hashtable();
		PostData.Add("plrId", plrId);

		IsSendCheater = isCheaterSend;
		IsCheaterKey = "data";

		OnCompleted += complete;
		Init();
    }

	internal override int Send()
	{
		return NetworkManager.Instance.Send(Url, PostData, OnResponse, IsSendCheater, false, 1000, false);
	}

    protected override void OnResponse(string response)
    {
        base.OnResponse(response);

        if (OnCompleted != null)
            OnCompleted(response);
    }
}
