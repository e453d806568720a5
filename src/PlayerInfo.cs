/*
 * Builds a player's profile from a server JSON object, copying each known field and falling back
 * to an empty string, zero, UnitTypes.NONE or FriendType.UNKNOWN when a field is missing or its
 * enum name does not parse.
 */
using System;

#region Player Info Struct
public struct PlayerInfo
{
	public string		id;
	public string		tribe;
	public string		name;
	public Int32		notoriety;
	public UnitTypes	leader;
	public string		facebookId;
	public Int32		lighthouseLevel;
	public FriendType	friendType;
	public bool			isOnline;

	public PlayerInfo(string playerId, JSONObject data)
	{
		id = playerId;
		// One string buffer is shared by all text lookups, and every branch assigns its field
		// explicitly, so a failed lookup never leaves another field's text behind.
		string s = string.Empty ;
		if (data.GetField(ref s, "tribe"))
		{
			tribe = s;
		}
		else
		{
			tribe = string.Empty;
		}
		if (data.GetField(ref s, "name"))
		{
			name = s;
		}
		else
		{
			name = string.Empty;
		}
		UnitTypes u;
		// The leader arrives as an enum name, so a text such as an unknown unit name falls back to
		// NONE instead of failing.
		if (data.GetField(ref s, "leader"))
		{
			u = UnitTypes.NONE;
			if (ToolKit.TryParseEnum<UnitTypes>(ref u, s))
			{
				leader = u;
			}
			else
			{
				leader = UnitTypes.NONE;
			}
		}
		else
		{
			leader = UnitTypes.NONE ;
		}
		if (data.GetField(ref s, "facebook_id"))
		{
			facebookId = s;
		}
		else
		{
			facebookId = string.Empty;
		}
		// Same sharing as the string buffer: notoriety and lighthouse level are each set on both
		// branches.
		int value = 0;
		if (data.GetField(ref value, "notoriety"))
		{
			notoriety = value;
		}
		else
		{
			notoriety = 0;
		}
		if (data.GetField(ref value, "lighthouse_level"))
		{
			lighthouseLevel = value;
		}
		else
		{
			lighthouseLevel = 0;
		}

		if (data.GetField(ref s, "friend_type"))
		{
			FriendType t = FriendType.UNKNOWN;
			if (ToolKit.TryParseEnum<FriendType>(ref t, s))
			{
				friendType = t;
			}
			else
			{
				friendType = FriendType.UNKNOWN;
			}
		}
		else
		{
			friendType = FriendType.UNKNOWN;
		}
		// Online status defaults to false and is read only when the key exists.
		isOnline = false;
		if (data.HasField("online"))
		{
			isOnline = data["online"].b;
		}
	}
}
#endregion PlayerInfo struct
