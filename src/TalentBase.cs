/*
 * Holds the per-level skill modifier values for one talent type, with one dictionary for each
 * talent level.
 */
using System.Collections.Generic;

public class TalentBase
{
	public TalentTypes talentType;

	/// <summary>
	/// The static maxTalentLevel (8) is set before any instance exists, so this array always has 8
	/// slots.
	/// </summary>
	public Dictionary<SkillModifierType, float>[] skillLevels = new Dictionary<SkillModifierType, float>[TalentBase.maxTalentLevel];

	public TalentBase()
	{
		// Fills every slot, so no level's dictionary is ever null.
		for (int i = 0; i < TalentBase.maxTalentLevel; i++)
		{
			this.skillLevels[i] = new Dictionary<SkillModifierType, float>();
		}
	}

	private static int maxTalentLevel = 8;
}
