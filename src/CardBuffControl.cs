/*
 * Keeps one active buff, a type and an effect amount, taken from the leader card spawned last and
 * reached through a static instance. CardSpawn looks up the leader's data and the player's copy of
 * it, clears the old buff, then reads the summoned unit's aura type and its level's aura effect
 * from UnitManager. ApplyBuff lets other code adjust a value when it asks for the active type. For
 * GROG_FOR_ALL, a coroutine heals living player soldiers once a second.
 */
using UnityEngine;
using System.Collections;

public class CardBuffControl : MonoBehaviour
{
	public static CardBuffControl instance;
	
	public CardBuffType		buffType;
	public float			buffEffect;
	
	/// <summary>
	/// Only the first component to be enabled becomes the instance; any later one stays enabled but
	/// is not reached through the static field.
	/// </summary>
	void OnEnable()
	{
		// set this as the instance
		if (instance == null)
		{
			ResetBuffs();
			instance = this;
		}
	}

	void OnDisable()
	{
		// if this is the instance remove it
		if (instance == this)
		{
			// Stops the heal coroutine, so it does not keep running once the instance is cleared.
			StopAllCoroutines();
			instance = null;
		}
	}
	
	public void ResetBuffs()
	{
		buffType = CardBuffType.NONE;
		buffEffect = 0;
	}
	
	/// <summary>
	/// TACTICIAN subtracts the effect and RAGE adds it, so RAGE with effect 2 turns 10 into 12; a
	/// type mismatch leaves the value unchanged.
	/// </summary>
	public void ApplyBuff(ref float value, CardBuffType type)
	{
		if (type != buffType)
		{
			return;
		}
		
		switch (buffType)
		{
			case CardBuffType.TACTICIAN: value -= buffEffect; break;
			case CardBuffType.RAGE: value += buffEffect; break;
		}
	}

	public void CardSpawn(eCardName card)
	{
		if (card == eCardName.NONE)
		{
			return;
		}

		LeaderCardData leader = CardManager.GetCardDataWithName(card) as LeaderCardData;
		if (leader == null
		||	leader.GetCardType() != eCardType.LEADER)
		{
			return;
		}
		
		PlayerCard entity = CardManager.GetPlayerCardWithName(card);
		if (entity == null)
		{
			return;
		}
		
		ResetBuffs();
		// Because the reset comes before the unit checks, the earlier buff and heal loop end even
		// when the new leader summons no unit.
		StopAllCoroutines();
		
		UnitTypes summon = leader.GetLeaderType(entity.Level);
		if (summon == UnitTypes.NONE)
		{
			return;
		}
		
		UnitStat stats = UnitManager.Instance.GetUnitStats(summon);
		buffType = (stats != null) ? stats.auraType : CardBuffType.NONE;

		int summonLevel = leader.GetUnitLevel(summon, entity.Level);
		UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(summon, summonLevel);
		buffEffect = (stat != null) ? stat.auraEffect : 0;
		
		if (buffType == CardBuffType.GROG_FOR_ALL && buffEffect != 0)
		{
			StartCoroutine(HealRoutine());
		}
	}
	
	IEnumerator HealRoutine()
	{
		// The type is checked on every tick, so ResetBuffs or a leader with a different aura ends
		// the loop.
		while (buffType == CardBuffType.GROG_FOR_ALL)
		{
			for (int index = 0, max = BaseSoldierAI.PlayerInstances.Count; index < max; index++)
			{
				BaseSoldierAI soldier = BaseSoldierAI.PlayerInstances[index];
				if (soldier == null || !soldier.isAlive)
				{
					continue;
				}
				
				// The effect is a fraction of max hitpoints: 0.05 on 200 heals 10 per tick.
				float value = soldier.maxHitpoints * buffEffect;
				soldier.Heal(Mathf.RoundToInt(value), null, false);
			}
			
			yield return Yielders.Get(1.0f);
		}
	}
	
	/// <summary>
	/// Various card buffs available.
	/// </summary>
	public enum CardBuffType
	{
		NONE,
		GROG_FOR_ALL,
		TACTICIAN,
		RAGE,
	}
	
	[System.Serializable]
	public class CardBuffValues
	{
		public CardBuffType		buffType;
		public eCardName		card;
		public float			aura;
	}
}
