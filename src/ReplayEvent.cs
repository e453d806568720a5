/*
 * Base for recorded replay events, each stamped with a time and bound to the replay record that is
 * current when it is constructed. A static table maps two-letter codes to concrete event types so
 * that saved JSON stores short names, with the full type name as the fallback in both directions.
 * Subclasses extend Save and Load with their own fields, implement Execute and DebugPrint, and may
 * override MergeTo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ReplayEvent
{
	private static readonly Dictionary<string, Type> s_typeMap;

	public ReplayRecord m_Record;

	public float m_Time;

	static ReplayEvent()
	{
		// Ordinal comparison makes the codes case-sensitive, and Add throws on a duplicate code,
		// which would make the static constructor fail.
		Dictionary<string, Type> dictionary = new Dictionary<string, Type>(StringComparer.Ordinal);
		dictionary.Add("AU", typeof(AttackUnitEvent));
		dictionary.Add("CP", typeof(CollectPickupEvent));
		dictionary.Add("CE", typeof(ConsumableEvent));
		dictionary.Add("EE", typeof(EndEvent));
		dictionary.Add("LS", typeof(LeaderSpecialAttackEvent));
		dictionary.Add("MT", typeof(MoveToUnitEvent));
		dictionary.Add("RT", typeof(RetreatEvent));
		dictionary.Add("SB", typeof(SpawnBuildingEvent));
		dictionary.Add("SP", typeof(SpawnPickupEvent));
		dictionary.Add("SU", typeof(SpawnUnitEvent));
		dictionary.Add("TB", typeof(TakeHitBuildingEvent));
		dictionary.Add("TU", typeof(TakeHitUnitEvent));
		dictionary.Add("UB", typeof(UnBlockEvent));
		dictionary.Add("HU", typeof(HealUnitEvent));
		dictionary.Add("CU", typeof(CheerUnitEvent));
		dictionary.Add("DT", typeof(DefensiveTriggerEvent));
		dictionary.Add("IC", typeof(InitCardEvent));
		s_typeMap = dictionary;
	}

	protected ReplayEvent()
	{
		m_Record = ReplayManager.Instance.GetReplayRecord();
	}

	public static Type GetTypeByShortName(string abbr)
	{
		if (s_typeMap.TryGetValue(abbr, out Type value))
		{
			return value;
		}
		// An unknown code is treated as a full type name, and Type.GetType returns null when
		// nothing matches.
		return Type.GetType(abbr);
	}

	public static string GetShortNameByType(Type type)
	{
		using (Dictionary<string, Type>.Enumerator enumerator = s_typeMap.GetEnumerator())
		{
			while (true)
			{
				if (enumerator.MoveNext())
				{
					KeyValuePair<string, Type> current = enumerator.Current;
					if (type != current.Value)
					{
						continue;
					}
					return current.Key;
				}
				// A type missing from the table is written under its full name, which
				// GetTypeByShortName later passes to Type.GetType. Each lookup scans the whole
				// table.
				return type.ToString();
			}
		}
	}

	public virtual JSONObject Save()
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		// The time is rounded to two decimals through string formatting, so 12.3456 is stored as
		// 12.35.
		jSONObject.AddField("T", float.Parse(m_Time.ToString("N2")));
		jSONObject.AddField("O", GetShortNameByType(GetType()));
		return jSONObject;
	}

	public virtual bool Load(JSONObject json)
	{
		if (json == null)
		{
			Debug.LogError("Replay load failed. JSON is null.");
			return false;
		}
		if (!json.GetField(ref m_Time, "T"))
		{
			Debug.LogError("Replay load failed. Time invalid or not found");
			return false;
		}
		return true;
	}

	public virtual bool MergeTo(ReplayEvent next)
	{
		// By default an event refuses to merge with the one that follows it.
		return false;
	}

	public abstract void Execute();

	public abstract string DebugPrint();
}
