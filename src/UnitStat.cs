/*
 * Holds per-unit-type stats parsed from JSON, with one UnitLevelStat per level and lookups for the
 * highest level and for an exact level.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UnitStat {
	
	public UnitTypes type;
	public CardBuffControl.CardBuffType auraType;
	public List<UnitLevelStat> levels = new List<UnitLevelStat>();

	public UnitStat(){}

	public UnitLevelStat GetMaxLevelStats(){
		UnitLevelStat ss = null;
		for(int i = 0, il = levels.Count; i < il; i++){
			UnitLevelStat s = levels[i];
			// Ties keep the earlier entry, and an empty list returns null.
			if(ss == null || s.level > ss.level){
				ss = s;
			}
		}
		return ss;
	}
	
	public UnitLevelStat GetLevelStats(int level){
		for(int i = 0, il = levels.Count; i < il; i++){
			UnitLevelStat s = levels[i];
			if(s != null && s.level == level){
				return s;
			}
		}
		return null;
	}
	
	public static UnitStat CreateFromJson(JSONObject data, int fallbackId){
		if(data == null) return null;
		
		// The type comes from the _unit enum field, falling back to a numeric id that must be a
		// defined nonzero UnitTypes value; otherwise null is returned.
		UnitTypes type = data.GetEnum<UnitTypes>("_unit", UnitTypes.NONE);
		if(type == UnitTypes.NONE){
			int rawType = data.GetInt("id", 0);
			
			if(rawType == 0 || !Enum.IsDefined(typeof(UnitTypes), rawType)){
				return null;
			}
			
			type = (UnitTypes)rawType;
		}

		UnitStat ss = new UnitStat();
		ss.type = type;
		ss.auraType = data.GetEnum<CardBuffControl.CardBuffType>(key: "aura_type", defaultValue: CardBuffControl.CardBuffType.NONE);
		
		JSONObject levels = data.GetField("unit_levels");
		// A missing unit_levels field yields a stat with no levels, and null level entries are
		// skipped.
		int il = levels == null ? 0 : levels.Count;
		for(int i = 0; i < il; i++){
			JSONObject curLevel = levels.list[i];
			if(curLevel == null) continue;
			
			ss.levels.Add(new UnitLevelStat(curLevel));
		}
		return ss;
	}

	public override string ToString(){
		System.Text.StringBuilder builder = new System.Text.StringBuilder("UnitStats:");
		builder.Append("\nType: ");
		builder.Append(this.type.ToString());
		// Each level's own ToString text is appended directly after the type.
		for(int i = 0; i < levels.Count; i++)
		{
			builder.Append(levels[i].ToString());
		}
		return builder.ToString();
	}
}
