/*
 * Runs one card of a daily card game: Init works out the card's reward from its type, a base
 * value, a bonus percent and a floor, then draws it on the card face. A tap (OnClick) or a paid
 * redraw with skulls leads to FlipCard, which starts the flip animation, grants the reward through
 * GiveRewardsToPlayer and reports the card number to parentScreen. The shared m_flippedThisCard
 * flag stops the tap and redraw paths once the card is turned. Init must run before any flip,
 * because it sets the reward fields and subscribes the redraw button that OnDestroy later
 * unsubscribes.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Card : MonoBehaviour
{
	/// <summary>
	/// Index reported to parentScreen when this card is flipped; -1 until assigned.
	/// </summary>
	public int CardNumber = -1;

	public GameObject rewardContainer;

	public GameObject extraDrawContainer;

	public GameObject extraDrawButton;

	public UILabel extraDrawPrice;

	public UISprite rewardImage;

	public UILabel rewardLabel;

	public UILabel durationLabel;

	/// <summary>
	/// Skull price of a paid redraw; Init replaces this default.
	/// </summary>
	private int m_redrawCost = 3;

	/// <summary>
	/// Base boost duration in hours, before the bonus percent stretches it.
	/// </summary>
	private int m_basicProductionMaxValue = 12;

	private CardRewards m_rewardType;

	private int m_rewardValue;

	private int m_productionDuration;

	/// <summary>
	/// Set once the card is turned; OnClick, the redraw button and UpdateScreenForFree all do
	/// nothing after that, unless SetFlipped clears it.
	/// </summary>
	private bool m_flippedThisCard;

	private bool m_disableTap;

	public bool Hasdata;

	public DailyCardGame parentScreen;

	/// <summary>
	/// True when the bonus raised the value, or the duration for boosts; the label then turns
	/// green.
	/// </summary>
	private bool m_isDoublerValue;

	private bool m_isDoublerExtraDraw;

	private Animator _animator;

	/// <summary>
	/// Removes the handler that Init added to the redraw button.
	/// </summary>
	private void OnDestroy()
	{
		if ((bool)extraDrawButton)
		{
			UIEventListener.Get(extraDrawButton).onClick -= OnClickExtraCardButton;
		}
	}

	/// <summary>
	/// The meaning of value depends on rewardType: a percent of storage for GOLD and RUM, a plain
	/// amount for SKULL and JACKPOT, and a boost percent for the production types. For example,
	/// with 5000 gold storage and value 10, the base is 500. A minValue of 800 raises that to 800,
	/// and bonusPct 50 gives a reward of 1200 with the doubler flag set.
	/// </summary>
	internal void Init(CardRewards rewardType, int value, int bonusPct, bool isDoublerExtraDraw, int minValue, int redrawCost)
	{
		m_isDoublerExtraDraw = isDoublerExtraDraw;
		m_rewardType = rewardType;
		if (m_rewardType == CardRewards.GOLD || m_rewardType == CardRewards.RUM)
		{
			float storageShare = (float)value / 100f;
			// Picks rum or gold storage by type, then takes the given share of it, truncated
			// toward zero.
			int baseValue = ((m_rewardType != CardRewards.GOLD) ? (int)((float)BuildingManager.Instance.GetInternalRumStorage() * storageShare) : (int)((float)BuildingManager.Instance.GetInternalGoldStorage() * storageShare));
			// minValue acts as a floor, so small storages still pay at least this much.
			if (baseValue <= minValue)
			{
				baseValue = minValue;
			}
			float bonusFactor = 1f + (float)bonusPct / 100f;
			// A bonusPct of 0 keeps the value equal to the base, so the doubler flag stays false.
			m_rewardValue = Mathf.RoundToInt((float)baseValue * bonusFactor);
			if (m_rewardValue > baseValue)
			{
				m_isDoublerValue = true;
			}
			else
			{
				m_isDoublerValue = false;
			}
		}
		else if (m_rewardType == CardRewards.SKULL || m_rewardType == CardRewards.JACKPOT)
		{
			float bonusFactor = 1f + (float)bonusPct / 100f;
			m_rewardValue = Mathf.RoundToInt((float)value * bonusFactor);
			if (m_rewardValue > value)
			{
				m_isDoublerValue = true;
			}
			else
			{
				m_isDoublerValue = false;
			}
		}
		else if (m_rewardType == CardRewards.GOLD_PRODUCTION || m_rewardType == CardRewards.RUM_PRODUCTION)
		{
			// For a boost the percent itself is not scaled; the bonus lengthens the duration
			// instead, so bonusPct 50 gives 12 × 1.5 = 18 hours.
			m_rewardValue = value;
			float bonusFactor = 1f + (float)bonusPct / 100f;
			m_productionDuration = Mathf.RoundToInt((float)m_basicProductionMaxValue * bonusFactor);
			if (m_productionDuration > m_basicProductionMaxValue)
			{
				m_isDoublerValue = true;
			}
			else
			{
				m_isDoublerValue = false;
			}
		}
		else
		{
			// DUD and any other type keep the raw value.
			m_rewardValue = value;
		}
		UpdateRewardGraphic();
		m_redrawCost = redrawCost;
		SetExtraDrawCost(m_redrawCost);
		if ((bool)extraDrawButton)
		{
			UIEventListener.Get(extraDrawButton).onClick += OnClickExtraCardButton;
		}
	}

	private void OnClick()
	{
		// A tap flips the card only if it has data, has not been flipped and taps are not
		// disabled.
		if (Hasdata && !m_flippedThisCard && !m_disableTap)
		{
			FlipCard(false);
		}
	}

	internal void FlipCard(bool isPremium)
	{
		// The reward is granted at once, while the coroutine reveals the face 0.27 s later.
		StartCoroutine(Flip(true));
		GiveRewardsToPlayer();
		m_flippedThisCard = true;
		if ((bool)parentScreen)
		{
			if (isPremium)
			{
				parentScreen.TriggerPremiumCard(CardNumber);
			}
			else
			{
				parentScreen.TriggerCard(CardNumber);
			}
		}
	}

	private void SetExtraDrawCost(int cost)
	{
		if ((bool)extraDrawPrice)
		{
			extraDrawPrice.text = cost.ToString();
			// The price turns red when skulls are at or below the cost; 3 skulls against a cost of
			// 3 shows red.
			extraDrawPrice.color = ((GameManager.Instance.GetSkullAmount() <= cost) ? Color.red : Color.white);
		}
	}

	/// <summary>
	/// A paid redraw checks the balance, logs the skull spend, deducts it, flips the card as
	/// premium and hides the redraw controls.
	/// </summary>
	private void OnClickExtraCardButton(GameObject go)
	{
		if (!m_flippedThisCard)
		{
			if (GameManager.Instance.GetSkullAmount() < m_redrawCost)
			{
				string text = Language.Get("NOT_ENOUGH_SKULLS_01", "Store");
				GUIManager.Instance.ShowImportantMessage(text);
				return;
			}
			EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.DailyCardGame, m_redrawCost));
			GameManager instance = GameManager.Instance;
			instance.SetSkullAmount(instance.GetSkullAmount() - m_redrawCost);
			// The flag is set before FlipCard, so a second click during the flip is ignored.
			m_flippedThisCard = true;
			FlipCard(true);
			if ((bool)extraDrawContainer)
			{
				NGUITools.SetActive(extraDrawContainer, false);
			}
		}
	}

	private void GiveRewardsToPlayer()
	{
		GameObject particleRes = null;
		// The event receives a count only for the matching type; JACKPOT skulls are reported as 0
		// here.
		int skulls = ((m_rewardType == CardRewards.SKULL) ? m_rewardValue : 0);
		int gold = ((m_rewardType == CardRewards.GOLD) ? m_rewardValue : 0);
		int rum = ((m_rewardType == CardRewards.RUM) ? m_rewardValue : 0);
		PirateEventCreator.DailyCardGame(skulls, gold, rum);
		switch (m_rewardType)
		{
		case CardRewards.SKULL:
			AudioManager.sharedInstance.PlaySound("general_confirm");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Rum_Collected");
			if (parentScreen != null)
			{
				particleRes = parentScreen.skullRewardParticleRes;
			}
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + m_rewardValue);
			break;
		case CardRewards.GOLD:
			AudioManager.sharedInstance.PlaySound("SFX/pick_up_money");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Gold_Collected");
			if (parentScreen != null)
			{
				particleRes = parentScreen.goldRewardParticleRes;
			}
			GameManager.Instance.AddGold(m_rewardValue, false);
			break;
		case CardRewards.RUM:
			AudioManager.sharedInstance.PlaySound("SFX/collect_rum");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Rum_Collected");
			if (parentScreen != null)
			{
				particleRes = parentScreen.rumRewardParticleRes;
			}
			GameManager.Instance.AddRum(m_rewardValue, false);
			break;
		case CardRewards.GOLD_PRODUCTION:
			AudioManager.sharedInstance.PlaySound("general_confirm");
			if (parentScreen != null)
			{
				particleRes = parentScreen.boostRewardParticleRes;
			}
			GameManager.Instance.SetGoldBuff(m_rewardValue, 24);
			break;
		case CardRewards.RUM_PRODUCTION:
			AudioManager.sharedInstance.PlaySound("general_confirm");
			if (parentScreen != null)
			{
				particleRes = parentScreen.boostRewardParticleRes;
			}
			GameManager.Instance.SetRumBuff(m_rewardValue, 24);
			break;
		case CardRewards.DUD:
			AudioManager.sharedInstance.PlaySound("general_confirm");
			break;
		case CardRewards.JACKPOT:
			AudioManager.sharedInstance.PlaySound("victory_cheering");
			GUIManager.Instance.PlayHudAnimation("Stronghold_Rum_Collected");
			if (parentScreen != null)
			{
				particleRes = parentScreen.jackpotRewardParticleRes;
			}
			// JACKPOT pays skulls just as SKULL does, with its own sound and particles.
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + m_rewardValue);
			break;
		}
		// DUD sets no particle, so nothing spawns. Any other effect is parented to the card, its
		// scale is reset to one and it is destroyed after 2.5 s.
		if (particleRes != null)
		{
			Vector3 position = base.transform.position;
			GameObject gameObject = UnityEngine.Object.Instantiate(particleRes, position, Quaternion.identity) as GameObject;
			if (gameObject != null)
			{
				gameObject.transform.parent = base.transform;
				gameObject.transform.localScale = Vector3.one;
				UnityEngine.Object.Destroy(gameObject, 2.5f);
			}
		}
	}

	/// <summary>
	/// Plays the matching turn animation, waits 0.27 s, then shows the reward container when the
	/// card turns up and hides it when it turns down.
	/// </summary>
	private IEnumerator Flip(bool isCardUp)
	{
		if (isCardUp)
		{
			PlayFlipAnim("Card_Game_New_Card_Turn");
		}
		else
		{
			PlayFlipAnim("Card_Game_New_Card_Turn_Opposite");
		}
		yield return new WaitForSeconds(0.27f);
		ShowRewardContainer(isCardUp);
	}

	private void UpdateRewardGraphic()
	{
		// The face is drawn only when all three widgets are assigned.
		if (!rewardImage || !durationLabel || !rewardLabel)
		{
			return;
		}
		NGUITools.SetActive(rewardLabel.gameObject, true);
		switch (m_rewardType)
		{
		case CardRewards.GOLD:
			rewardImage.atlas = parentScreen.miscAtlas;
			rewardImage.spriteName = "gold_coin_large";
			NGUITools.SetActive(durationLabel.gameObject, false);
			rewardLabel.text = m_rewardValue.ToString();
			rewardLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			break;
		case CardRewards.RUM:
			rewardImage.atlas = parentScreen.guiAtlas;
			rewardImage.spriteName = "rum_icon";
			NGUITools.SetActive(durationLabel.gameObject, false);
			rewardLabel.text = m_rewardValue.ToString();
			rewardLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			break;
		case CardRewards.SKULL:
			rewardImage.atlas = parentScreen.guiAtlas;
			rewardImage.spriteName = "skull_icon";
			NGUITools.SetActive(durationLabel.gameObject, false);
			rewardLabel.text = m_rewardValue.ToString();
			rewardLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			break;
		case CardRewards.GOLD_PRODUCTION:
			rewardImage.atlas = parentScreen.miscAtlas;
			rewardImage.spriteName = "gold_coin_large";
			NGUITools.SetActive(durationLabel.gameObject, true);
			durationLabel.text = m_productionDuration + Language.Get("DURATION_HOUR", "Buildings");
			durationLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			rewardLabel.text = "+" + m_rewardValue + "%";
			rewardLabel.color = Color.white;
			break;
		case CardRewards.RUM_PRODUCTION:
			rewardImage.atlas = parentScreen.guiAtlas;
			rewardImage.spriteName = "rum_icon";
			NGUITools.SetActive(durationLabel.gameObject, true);
			durationLabel.text = m_productionDuration + Language.Get("DURATION_HOUR", "Buildings");
			durationLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			rewardLabel.text = "+" + m_rewardValue + "%";
			rewardLabel.color = Color.white;
			break;
		case CardRewards.JACKPOT:
			rewardImage.atlas = parentScreen.marketAtlas;
			rewardImage.spriteName = "market_skulls_4";
			NGUITools.SetActive(durationLabel.gameObject, true);
			durationLabel.text = Language.Get("EPIC", "DailyMissions");
			durationLabel.color = Color.magenta;
			rewardLabel.text = m_rewardValue.ToString();
			rewardLabel.color = ((!m_isDoublerValue) ? Color.white : Color.green);
			break;
		case CardRewards.DUD:
			rewardImage.atlas = parentScreen.miscAtlas;
			rewardImage.spriteName = "Evil_Scally_resize";
			// The DUD image moves up 20 units from its current position on every call.
			rewardImage.transform.localPosition = new Vector3(rewardImage.transform.localPosition.x, rewardImage.transform.localPosition.y + 20f, rewardImage.transform.localPosition.z);
			NGUITools.SetActive(durationLabel.gameObject, false);
			rewardLabel.text = Language.Get("DAILYCARDGAME_EMPTY", "CardGame");
			rewardLabel.color = Color.white;
			break;
		}
		if ((bool)rewardImage)
		{
			UISpriteData atlasSprite = rewardImage.GetAtlasSprite();
			if (atlasSprite != null)
			{
				// Fits the sprite into a 220×244 box; 0.90163934 is 220/244. A 300×200 sprite
				// (ratio 1.5) gets width 220 and height 146. A 100×200 sprite (ratio 0.5) gets
				// height 244 and width 122.
				float num = (float)atlasSprite.width / (float)atlasSprite.height;
				if (num > 0.90163934f)
				{
					rewardImage.width = 220;
					rewardImage.height = (int)((float)rewardImage.width / num);
				}
				else
				{
					rewardImage.height = 244;
					rewardImage.width = (int)((float)rewardImage.height * num);
				}
			}
		}
	}

	/// <summary>
	/// On cards not yet turned, this shows or hides the redraw controls and disables the collider
	/// so taps stop, whatever showState is.
	/// </summary>
	internal void UpdateScreenForFree(bool showState)
	{
		if (m_flippedThisCard)
		{
			return;
		}
		if ((bool)extraDrawContainer)
		{
			NGUITools.SetActive(extraDrawContainer, showState);
		}
		BoxCollider component = GetComponent<BoxCollider>();
		if ((bool)component)
		{
			component.enabled = false;
		}
	}

	private void PlayFlipAnim(string animName)
	{
		// The Animator is fetched once and cached; with no Animator, no animation plays.
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}
		if (!(_animator == null))
		{
			_animator.Play(animName);
		}
	}

	/// <summary>
	/// Lets the parent mark a card as turned, or clear that mark, without granting a reward.
	/// </summary>
	public void SetFlipped(bool flipped)
	{
		m_flippedThisCard = flipped;
	}

	public void DisableTap(bool yes)
	{
		m_disableTap = yes;
	}

	/// <summary>
	/// Plays only the flip animation and toggles the reward container; it grants no reward and
	/// leaves the flipped flag unchanged.
	/// </summary>
	public void FlipCardFaceUp(bool value)
	{
		StartCoroutine(Flip(value));
	}

	private void ShowRewardContainer(bool show)
	{
		if (rewardContainer != null)
		{
			NGUITools.SetActive(rewardContainer, show);
		}
	}
}
