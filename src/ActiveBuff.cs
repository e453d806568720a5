/*
 * Tracks one player's timed buffs, where each ActiveBuff pairs a static buff definition with an
 * end time. RequestActiveBuffs fetches the list from the server and OnActiveBuffsResponse rebuilds
 * activeBuffs from the reply. AddBuff and RemoveBuff change the local list and can post the change
 * to the server for the local player. The ID and yield lookups count a buff only while its end
 * time is later than the network UTC time, and BuffManager's static list must be loaded before IDs
 * can be resolved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

public struct ActiveBuff
{
    internal StaticBuff buff;
    internal DateTime endTime;

    /// <summary>
    /// GetActiveBuff returns such a value when nothing matches, and its MinValue end time never
    /// counts as active.
    /// </summary>
    public void Init()
    {
        buff.Init();
        endTime = DateTime.MinValue;
    }
}

public class ActiveBuffContainer
{
    /// <summary>
    /// Raised with the request ID once a response is handled, including when the response holds no
    /// list.
    /// </summary>
    public static Action<int> OnActiveBuffsReceived;
    
    /// <summary>
    /// Set once a request is made for another player's ID and never cleared here; a remote
    /// container ignores AddBuff, makes no server removals and raises list-change events instead.
    /// </summary>
    private bool isRemotePlayer = false;
    internal List<ActiveBuff> activeBuffs = new List<ActiveBuff>();

    /// <summary>
    /// A value of -1 means no request is waiting, and RequestActiveBuffs refuses to start another
    /// while this holds an ID.
    /// </summary>
    private int pendingRequestId = -1;
	
    internal bool HasBuffInCategory(BuffCategory cat)
    {
		bool contains = false;
		// The three shop categories count as one group, so asking for any of them matches an
		// active buff in any of the three.
		if (cat == BuffCategory.BUFF_SHOP_STRONGHOLD || cat == BuffCategory.BUFF_SHOP_TACTICS || cat == BuffCategory.BUFF_SHOP_UNITS)
		{
			contains = true;
		}
		
        // This check ignores end times, so an expired entry still in the list counts.
        for (int i = 0; i < activeBuffs.Count; i++)
		{
            if (cat == activeBuffs[i].buff.buffCategory)
			{
                return true;
            }
            
            if (contains &&
                (activeBuffs[i].buff.buffCategory == BuffCategory.BUFF_SHOP_STRONGHOLD ||
                activeBuffs[i].buff.buffCategory == BuffCategory.BUFF_SHOP_TACTICS ||
                activeBuffs[i].buff.buffCategory == BuffCategory.BUFF_SHOP_UNITS))
            {
                return true;
            }
        }

        return false;
    }
	
    internal float GetBuffMultiplier(BuffID buffID)
    {
        for (int i = 0; i < activeBuffs.Count; i++)
        {
            if (buffID == activeBuffs[i].buff.buffId)
			{
				if (activeBuffs[i].endTime > NetworkManager.GetCurrentUTCTime())
				{
					// The yield is a percentage, so a yield of 25 gives 1.25. The first unexpired
					// entry with the ID decides, and without one the result is 1.
					return 1 + ((int)activeBuffs[i].buff.buffYield / 100f);
				}
            }
        }
		
		return 1;
    }
	
    internal float GetYieldMultiplier(buffYieldType yieldType)
    {
		float multiplier = 0;
        for (int i = 0; i < activeBuffs.Count; i++)
        {
            if (yieldType == activeBuffs[i].buff.yieldType)
			{
				if (activeBuffs[i].endTime > NetworkManager.GetCurrentUTCTime())
				{
					// The yields of every unexpired buff of this type are added: yields of 25 and
					// 10 give 1 + 0.35 = 1.35.
					multiplier += ((int)activeBuffs[i].buff.buffYield/100f);
				}
            }
        }
		
		return 1 + multiplier;
    }
	
    internal bool IsBuffActive(BuffID buffID)
    {
		for (int i = 0; i < activeBuffs.Count; i++)
        {
            if (buffID == activeBuffs[i].buff.buffId)
			{
                if (activeBuffs[i].endTime > NetworkManager.GetCurrentUTCTime())
				{
					return true;
				}
				// Only the first entry with the ID is checked, and if it has expired the search
				// stops even when a later entry has the same ID.
				break;
            }
        }
		
		return false;
    }
	
	internal ActiveBuff GetActiveBuff(BuffID buffID)
	{
		for (int i = 0; i < activeBuffs.Count; i++)
        {
            if (buffID == activeBuffs[i].buff.buffId)
			{
                if (activeBuffs[i].endTime > NetworkManager.GetCurrentUTCTime())
				{
					return activeBuffs[i];
				}
				break;
            }
        }

        // When no unexpired buff matches, an initialised empty buff is returned, since the struct
        // cannot be null.
        var ab = new ActiveBuff();
        ab.Init();
		return ab;
	}

    internal bool RequestActiveBuffs(string thePlayer, ref int requestId)
    {
        // we're already getting the buffs! wait until the response arrives
        if (pendingRequestId != -1)
        {
            return false;
        }

        // Without the static buff list the response could not resolve IDs, so no request is
        // started.
        if (BuffManager.Instance == null || !BuffManager.Instance.StaticBuffListReceived)
        {
            return false;
        }

        // requestId is handed back so the caller can match it with the later OnActiveBuffsReceived
        // call.
        requestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buffs/" + thePlayer, null, OnActiveBuffsResponse));
        pendingRequestId = requestId;
        
        if (thePlayer != GameManager.Instance.GetPlayerId())
            isRemotePlayer = true;

        return true;
    }

    private void OnActiveBuffsResponse(string requestResult)
    {
        if (this == null)
            return;

        // A reply is handled only while the pending ID equals the network manager's last request
        // ID; otherwise it is dropped and the pending ID stays set.
        if (BuffManager.Instance == null || BuffManager.Instance._staticBuffList == null || pendingRequestId != NetworkManager.Instance.lastRequestId)
        {
            return;
        }

        if (activeBuffs.Count > 0)
        {
            // Buffs are only cleared locally before reloading; the server keeps its copy.
            ClearBuffs(false);
        }
		
		int i;
        ActiveBuff ab;
        int id = pendingRequestId;
        // The pending ID is cleared before parsing, so a new request can start from the event
        // handlers below.
        pendingRequestId = -1;

        // A null body is parsed as JSON null, which has no list, so it ends with the received
        // event.
        JSONObject buffObject = new JSONObject( requestResult ?? "null" );
        if(buffObject.list == null)
        {
            if (OnActiveBuffsReceived != null)
            {
                OnActiveBuffsReceived(id);
            }
            return;
        }
		
		List<JSONObject> buffs = buffObject.list;
		JSONObject field;
        BuffID buffID = BuffID.NONE;
	    
	    for (i = 0 ; i < buffs.Count; i++) 
        {
		    ab = new ActiveBuff();
            // Entries whose ID does not parse as a BuffID are skipped.
            if (!ToolKit.TryParseEnum<BuffID>(ref buffID, GetString(buffs[i], "buffid")))
            {
                continue;
            }
            
		    foreach (var sb in BuffManager.Instance._staticBuffList)
		    {
		        if (sb.buffId == buffID)
                {
                    ab.buff = sb;
                    break;
                }
		    }
            
		    if (ab.buff.buffId == BuffID.NONE)
            {
                continue;
            }

			field = buffs[i].GetField("endtime");
			if ( field && field.IsString )
			{
				// End times use the Finnish culture format, the same one SendAddBuff writes. If
				// parsing fails, endTime is DateTime.MinValue and the buff counts as expired.
				DateTime.TryParse( field.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out ab.endTime );
                
                // Only unexpired buffs are kept, and entries without a string endtime are dropped.
                if (ab.endTime > NetworkManager.GetCurrentUTCTime())
                {
                    activeBuffs.Add(ab);
                }

                // if just arrived from server, add it as a buff to the GameManager's player
                if (GameManager.Instance && !isRemotePlayer)
                {
                    if (ab.endTime <= NetworkManager.GetCurrentUTCTime())
                    {
                        // For the local player an expired buff is deleted on the server only,
                        // since it was never added to the list.
                        RemoveBuff(ab.buff, false, true);
                    }
                    if (BuffManager.OnBuffStateChanged != null)
                    {
                        // Listeners learn about each loaded buff of the local player through this
                        // event.
                        BuffManager.OnBuffStateChanged(buffID, true, isRemotePlayer);
                    }
                }
			}
        }

        if (OnActiveBuffsReceived != null)
        {
            OnActiveBuffsReceived(id);
        }
    }

    internal void ClearBuffs( bool removeFromServer )
    {
        // The loop walks backwards while RemoveBuff deletes entries, and the final Clear empties
        // anything left.
        for(int i = activeBuffs.Count - 1; i >=0; --i)
        {
            RemoveBuff(activeBuffs[i].buff, true, removeFromServer);
        }

        if (isRemotePlayer && BuffManager.OnBuffListChanged != null)
        {
            BuffManager.OnBuffListChanged();
        }

        activeBuffs.Clear();
    }
    
    /// <summary>
    /// Cancels the outstanding buff request, if any, so that a new one can start.
    /// </summary>
    private void CancelPendingRequest()
    {
        if (pendingRequestId != -1)
        {
            if (NetworkManager.Instance != null)
            {
                NetworkManager.Instance.CancelNetworkRequest(pendingRequestId);
                pendingRequestId = -1;
                
                if (isRemotePlayer && BuffManager.OnBuffListChanged != null)
                {
                    BuffManager.OnBuffListChanged();
                }
            }
        }
    }

    /// <summary>
    /// When each boost can be bought again.
    /// </summary>
    private Dictionary<BuffID, DateTime> cooldownEnds = new Dictionary<BuffID, DateTime>();

    /// <summary>
    /// Starts the cooldown of a boost: it lasts as long as the boost itself.
    /// </summary>
    internal void ResetCoolDown(BuffID buffID)
    {
        // If the lookup fails, the duration comes from the default set by Init.
        StaticBuff sb = new StaticBuff();
        sb.Init();
        if (BuffManager.Instance != null)
        {
            BuffManager.Instance.GetStaticBuffByID(buffID, ref sb);
        }
        // buffDuration is in hours, so a duration of 2 ends the cooldown two hours from now.
        cooldownEnds[buffID] = NetworkManager.GetCurrentUTCTime() + new TimeSpan(sb.buffDuration, 0, 0);
    }

    /// <summary>
    /// Sets the cooldown of a boost to end after the given seconds.
    /// </summary>
    internal void ResetCoolDown(BuffID buffID, int cooldownExpires)
    {
        // For example, 90 ends the cooldown 90 seconds from now.
        cooldownEnds[buffID] = NetworkManager.GetCurrentUTCTime().AddSeconds(cooldownExpires);
    }

	protected string GetString(JSONObject buffObject, string field)
    {
        // A missing field reads as an empty string.
        return (buffObject[field] != null) ? buffObject[field].str : string.Empty;
    }

    internal void AddBuff( BuffID buffID )
    {
        // Buffs of a remote player are read-only here, so adding one does nothing.
        if (isRemotePlayer)
        {
            return;
        }

        StaticBuff sb = new StaticBuff();
        sb.Init();

		if (!BuffManager.Instance.GetStaticBuffByID(buffID, ref sb))
        {
            return;
        }

	    ActiveBuff ab = new ActiveBuff();
	    ab.Init();
	    ab.buff = sb;
	    // Durations are whole hours, so a buffDuration of 3 ends the buff three hours from now.
	    ab.endTime = NetworkManager.GetCurrentUTCTime() + new TimeSpan(sb.buffDuration, 0, 0);
		activeBuffs.Add( ab );

		// The server is sent the same end time, in the format OnActiveBuffsResponse parses.
		SendAddBuff(buffID, ab.endTime);
		
		if(BuffManager.OnBuffStateChanged != null)
		{
			BuffManager.OnBuffStateChanged( buffID, true, isRemotePlayer );
		}
    }

	internal void AddBuff(BuffID buffID, int noOfHours)
	{
        if (isRemotePlayer)
        {
            return;
        }

		StaticBuff sb = new StaticBuff();
        sb.Init();
		if (!BuffManager.Instance.GetStaticBuffByID(buffID, ref sb))
        {
            return;
        }
		
        // The looked-up duration is replaced by the given hours before the end time is worked out.
        sb.buffDuration = noOfHours;
	    ActiveBuff ab = new ActiveBuff();
	    ab.Init();
	    ab.buff = sb;
		ab.endTime = NetworkManager.GetCurrentUTCTime() + new TimeSpan(sb.buffDuration, 0, 0);
		activeBuffs.Add(ab);
		
		SendAddBuff(buffID, ab.endTime);

		if(BuffManager.OnBuffStateChanged != null)
		{
			BuffManager.OnBuffStateChanged( buffID, true, isRemotePlayer );
		}
	}

    private void SendAddBuff( BuffID buffID, DateTime endTime )
    {
		JSONObject jsonObject = new JSONObject( JSONObject.Type.OBJECT );
        jsonObject.AddField( "buffid", buffID.ToString() );
        jsonObject.AddField("endtime", endTime.ToString(new CultureInfo("fi-FI")));

        NetworkManager m = NetworkManager.Instance;
		string url = "/buffs/add/" + GameManager.Instance.GetPlayerId();
        Hashtable postData = new Hashtable();
        postData.Add( "data", jsonObject.ToString());
		m.BeginNetworkRequest(new NetworkRequest(url, postData));
    }

    internal void RemoveBuff(StaticBuff buff, bool removeFromContainer, bool removeFromServer)
    {
        if (removeFromContainer)
        {
            foreach (var a in activeBuffs)
            {
                if(a.buff.buffId != buff.buffId)
                {
                    continue;
                }
                // The break right after Remove is needed because continuing a foreach over a
                // changed List throws. Only the first entry with that ID is removed.
                activeBuffs.Remove(a);
                break;
            }
        }
        
        // Server removal applies only to the local player.
        if (removeFromServer && !isRemotePlayer)
        {
            JSONObject jsonObject = new JSONObject( JSONObject.Type.OBJECT );
            
            jsonObject.AddField("buffid", buff.buffId.ToString());
            NetworkManager m = NetworkManager.Instance;
            string url = "/buffs/remove/" + GameManager.Instance.GetPlayerId();
            Hashtable postData = new Hashtable();
            postData.Add( "data", jsonObject.ToString());
            m.BeginNetworkRequest(new NetworkRequest(url, postData));
        }
		
		if(isRemotePlayer && BuffManager.OnBuffListChanged != null)
		{
			BuffManager.OnBuffListChanged();
		}
		
		// Raised with false for every removal, whether the player is remote or local.
		if(BuffManager.OnBuffStateChanged != null)
		{
			BuffManager.OnBuffStateChanged( buff.buffId, false, isRemotePlayer );
		}
    }
}
