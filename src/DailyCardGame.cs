/*
 * Runs the daily card game popup as a timed chain of stages: intro, an optional building reward,
 * dealing, shuffling, picking and a closing countdown. Each stage plays an Animator state, waits,
 * then shows the full-screen overlay and schedules its exit with Invoke. A tap on the overlay runs
 * that same exit early, chosen by the OverlayClickHandler stage counter. Init must run first to
 * reset counters and set up labels and timeline slots. Card rewards come from the shared static
 * list in DailyCardGameParams, which is dealt, shuffled in place and dealt again; each pick is
 * counted against the allowed draws and reported to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyCardGame : MonoBehaviour
{
	private void Start()
	{
		HUDElement.HideHud(true);
	}

	private void OnDestroy()
	{
		HUDElement.ShowHud();
		if (this.overlay)
		{
			// Removes the handler added in Awake so the overlay's listener keeps no reference to
			// this destroyed component.
			UIEventListener.Get(this.overlay).onClick -= new UIEventListener.VoidDelegate(this.OverlayClicked);
		}
	}

	private void Awake()
	{
		this.animator = base.GetComponent<Animator>();
		if (this.overlay)
		{
			UIEventListener.Get(this.overlay).onClick += new UIEventListener.VoidDelegate(this.OverlayClicked);
		}
	}

	/// <summary>
	/// Resets the per-session counters and panels, then starts the intro. Calling it again restarts
	/// from the first stage, except that increaser keeps its old value when day is 7 or less.
	/// </summary>
	public void Init(int numberOfPossibleDraws, int day)
	{
		this.numberOfPossibleDraws = numberOfPossibleDraws;
		this.numberOfSelectedCards = 0;
		this.numberOfFlippedCards = 0;
		this.MarkAllAsChoosen = false;
		this.OverlayClickHandler = 0;
		this.CurrentDay = day;
		if (this.banner)
		{
			NGUITools.SetActive(this.banner, true);
		}
		if (this.timelineBar)
		{
			NGUITools.SetActive(this.timelineBar, true);
		}
		if (this.next)
		{
			NGUITools.SetActive(this.next, false);
		}
		if (this.cardGame)
		{
			NGUITools.SetActive(this.cardGame, false);
		}
		if (this.rewards)
		{
			NGUITools.SetActive(this.rewards, false);
		}
		if (this.goodbye)
		{
			NGUITools.SetActive(this.goodbye, false);
		}
		if (this.draws)
		{
			NGUITools.SetActive(this.draws, false);
		}
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, false);
		}
		this.dayLabel.text = Language.Get("CARDGAME_DAY", "Text") + " " + this.CurrentDay.ToString();
		this.streakLabel.text = Language.Get("DAILYCARDGAME_NEW_01", "CardGame").Replace("{X}", GameManager.Instance.GetBestLoginStreak().ToString());
		if (this.CurrentDay > 7)
		{
			// Extra percentage applied to the cards from day 8 on: day 8 gives 10, day 12 gives 10
			// + 4*2 = 18, and from day 53 on the result is held at 100.
			this.increaser = 10 + (this.CurrentDay - 8) * 2;
			if (this.increaser > 100)
			{
				this.increaser = 100;
			}
		}
		for (int i = 0; i < this.slots.Length; i++)
		{
			if (!(this.slots[i] == null))
			{
				// The slot index is offset so the current day sits in slot 4: on day 10, slot 0
				// shows day 6 and slot 4 shows day 10.
				this.slots[i].Init(i + day - 4, day, day);
			}
		}
		this.Refresh();
		base.StartCoroutine(this.ShowIntro());
	}

	private IEnumerator ShowIntro()
	{
		this.PlayAnimation("Daily_Card_Game_New_Open", true);
		AudioManager.sharedInstance.playSfx("SFX/cardgame_open");
		yield return new WaitForSeconds(1.35f);
		// Stage 1: an overlay tap now runs ExitIntro.
		this.OverlayClickHandler++;
		this.Invoke("ExitIntro", 5f);
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, true);
		}
		yield break;
	}

	private void ExitIntro()
	{
		// Runs from either the timer or an overlay tap; cancelling keeps the other path from
		// running it a second time.
		this.CancelInvoke("ExitIntro");
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, false);
		}
		base.StartCoroutine(this.EnterRewards());
	}

	private IEnumerator EnterRewards()
	{
		this.PlayAnimation("Daily_Card_Game_New_Timeline_Exit", true);
		yield return new WaitForSeconds(0.1f);
		// A building reward is shown only on days 3, 6, 9, 12 and 15, and only if the day beats
		// the best login streak. For example, day 6 with a best streak of 5 shows it; with a best
		// streak of 6 it is skipped.
		if (this.CurrentDay > 0 && this.CurrentDay < 16 && this.CurrentDay % 3 == 0 && this.CurrentDay > GameManager.Instance.GetBestLoginStreak())
		{
			this.ShowRewards();
		}
		else
		{
			// Skips stage number 2 so the deal stage still ends on 3, the same value the reward
			// path reaches.
			this.OverlayClickHandler++;
			this.DealCards();
		}
		yield break;
	}

	private void ShowRewards()
	{
		this.currentRewardBuilding = GameManager.Instance.GetAvailableFreePremiumBuilding(this.CurrentDay);
		GameManager.Instance.GetAvailableFreePremiumBuilding(this.CurrentDay);
		if (this.buildingRewardSprite)
		{
			// The sprite name is the lower-cased enum name plus "_icon", so the atlas must contain
			// a sprite named that way.
			this.buildingRewardSprite.spriteName = this.currentRewardBuilding.ToString().ToLower() + "_icon";
		}
		if (this.buildingRewardName)
		{
			this.buildingRewardName.text = Language.Get(this.currentRewardBuilding.ToString(), "Buildings").ToUpperInvariant();
		}
		if (this.buildingRewardDescription)
		{
			if (this.CurrentDay < 15)
			{
				NGUITools.SetActive(this.buildingRewardDescription.gameObject, true);
				// Points at the next reward day, three days on; day 15 has no later one, so the
				// text is hidden there.
				this.buildingRewardDescription.text = Language.Get("DAILYCARDGAME_SPECIAL_02", "CardGame").Replace("{X}", (this.CurrentDay + 3).ToString());
			}
			else
			{
				NGUITools.SetActive(this.buildingRewardDescription.gameObject, false);
			}
		}
		base.StartCoroutine(this.ShowRewardsCoRoutine());
	}

	private IEnumerator ShowRewardsCoRoutine()
	{
		this.PlayAnimation("Daily_Card_Game_New_Rewards_Appear", true);
		yield return new WaitForSeconds(1f);
		// Stage 2: an overlay tap now runs ExitRewards.
		this.OverlayClickHandler++;
		this.Invoke("ExitRewards", 5f);
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, true);
		}
		yield break;
	}

	private void ExitRewards()
	{
		this.CancelInvoke("ExitRewards");
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, false);
		}
		base.StartCoroutine(this.DestroyRewards());
	}

	private IEnumerator DestroyRewards()
	{
		this.PlayAnimation("Daily_Card_Game_New_Reward_Exit", true);
		yield return new WaitForSeconds(0.2f);
		this.DealCards();
		yield break;
	}

	private void DealCards()
	{
		// Cards only receive rewards if the server-filled list has entries; otherwise they keep
		// whatever they were given before.
		if (DailyCardGameParams.CardRewards != null && DailyCardGameParams.CardRewards.Count > 0)
		{
			this.GiveAwayRewards(DailyCardGameParams.CardRewards);
		}
		Card[] array = this.cards;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].SetFlipped(true);
		}
		base.StartCoroutine(this.DealCardsCoRoutine());
	}

	/// <summary>
	/// Card i gets reward i; when there are fewer rewards than cards, the remaining cards repeat
	/// the first reward. CardNumber is 1-based.
	/// </summary>
	private void GiveAwayRewards(List<DailyCardGame.CardDetails> CardRewards)
	{
		if (CardRewards == null || CardRewards.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < this.cards.Length; i++)
		{
			if (this.cards[i])
			{
				if (i < CardRewards.Count)
				{
					this.cards[i].Init(CardRewards[i].reward, CardRewards[i].amount, this.increaser, false, DailyCardGameParams.Luxury, DailyCardGameParams.Marine);
					this.cards[i].Hasdata = true;
				}
				else
				{
					this.cards[i].Init(CardRewards[0].reward, CardRewards[0].amount, this.increaser, false, DailyCardGameParams.Luxury, DailyCardGameParams.Marine);
					this.cards[i].Hasdata = true;
				}
				this.cards[i].CardNumber = i + 1;
			}
		}
	}

	private IEnumerator DealCardsCoRoutine()
	{
		this.PlayAnimation("Daily_Card_Game_New_Cards_Open", true);
		AudioManager.sharedInstance.playSfx("SFX/cardgame_deal");
		yield return new WaitForSeconds(1.1f);
		// Stage 3: an overlay tap now starts the card game.
		this.OverlayClickHandler++;
		this.Invoke("StartCardgame", 5f);
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, true);
		}
		yield break;
	}

	private void StartCardgame()
	{
		this.CancelInvoke("StartCardgame");
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, false);
		}
		Card[] array = this.cards;
		for (int i = 0; i < array.Length; i++)
		{
			// Turns every card face down before the shuffle, so the reassignment in PickCardsUp
			// cannot be seen.
			array[i].FlipCardFaceUp(false);
			array[i].SetFlipped(true);
		}
		base.StartCoroutine(this.PickCardsUp());
	}

	/// <summary>
	/// Fisher-Yates shuffle in place. For three items, index 2 swaps with a random index from 0 to
	/// 2, then index 1 with one from 0 to 1.
	/// </summary>
	private void Shuffle<T>(List<T> list)
	{
		System.Random random = new System.Random();
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = random.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	private IEnumerator PickCardsUp()
	{
		this.PlayAnimation("Daily_Card_Game_New_Cards_Shuffle", true);
		if (AudioManager.sharedInstance)
		{
			AudioManager.sharedInstance.playSfx("SFX/cardgame_shuffle");
		}
		yield return new WaitForSeconds(0.05f);
		if (DailyCardGameParams.CardRewards.Count > 0)
		{
			// Reorders the shared static list itself, then deals it again so each card's reward
			// differs from the one shown face up.
			this.Shuffle<DailyCardGame.CardDetails>(DailyCardGameParams.CardRewards);
			this.GiveAwayRewards(DailyCardGameParams.CardRewards);
		}
		yield return new WaitForSeconds(1f);
		Card[] array = this.cards;
		for (int i = 0; i < array.Length; i++)
		{
			Card card = array[i];
			if (card)
			{
				card.SetFlipped(false);
			}
		}
		yield break;
	}

	/// <summary>
	/// A negative argument marks a paid jackpot pick. The remaining count can go below zero when
	/// picks continue after the free draws are gone.
	/// </summary>
	internal void PerformCardPicked(int perceived)
	{
		bool flag = perceived < 0;
		this.numberOfSelectedCards++;
		GameManager.Instance.PickedCardGameToday(1);
		if (this.numberOfSelectedCards >= this.numberOfPossibleDraws)
		{
			if (!this.cardsHaveFlipped)
			{
				// Once the limit is reached, every card is turned face up to show what the other
				// cards held, and the close button appears.
				this.FlipCards(true);
				this.PlayAnimation("Daily_Card_Game_New_Close_Button_Appear", true);
			}
		}
		JSONObject jsonobject = new JSONObject(JSONObject.Type.OBJECT);
		// With 2 allowed draws, the first pick sends left 1 and used 1.
		jsonobject.AddField("left", this.numberOfPossibleDraws - this.numberOfSelectedCards);
		jsonobject.AddField("used", this.numberOfSelectedCards);
		jsonobject.AddField("jackpot", flag);
		NetworkManager instance = NetworkManager.Instance;
		string url = "/cards/" + GameManager.Instance.GetPlayerId();
		Hashtable hashtable = new Hashtable();
		hashtable.Add("data", jsonobject.Print(false));
		instance.BeginNetworkRequest(new NetworkRequest(url, hashtable, null, false, 0));
		this.Refresh();
	}

	/// <summary>
	/// A free draw was taken from the given card (1-based). Once no free draw is left, the cards
	/// not yet taken stop answering taps and offer the paid extra draw instead.
	/// </summary>
	internal void TriggerCard(int cardNumber)
	{
		this.PerformCardPicked(cardNumber);
		this.OfferExtraDrawsWhenNoneLeft();
	}

	/// <summary>
	/// A paid extra draw was taken from the given card; it is reported as a jackpot pick.
	/// </summary>
	internal void TriggerPremiumCard(int cardNumber)
	{
		this.PerformCardPicked(-cardNumber);
		this.OfferExtraDrawsWhenNoneLeft();
	}

	/// <summary>
	/// A count of zero or below covers the negative values that extra paid picks produce.
	/// </summary>
	private void OfferExtraDrawsWhenNoneLeft()
	{
		if (this.GetCardsLeftToDraw() > 0)
		{
			return;
		}
		for (int i = 0; i < this.cards.Length; i++)
		{
			if (this.cards[i])
			{
				this.cards[i].UpdateScreenForFree(true);
			}
		}
	}

	private void FlipCards(bool cardFaceUp)
	{
		// Expects the cards array to hold at least ten entries; a shorter array throws here.
		for (int i = 0; i < 10; i++)
		{
			if (this.cards[i])
			{
				this.cards[i].FlipCardFaceUp(cardFaceUp);
			}
		}
	}

	internal void HasFlipped(int cardNumber)
	{
		this.numberOfFlippedCards++;
		// After the second flip, and on every later one, all cards are turned face down again.
		if (this.numberOfFlippedCards >= 2)
		{
			this.FlipCards(false);
		}
	}

	public void Refresh()
	{
		UILabel uilabel = this.drawsLabel;
		int num = this.numberOfPossibleDraws - this.numberOfSelectedCards;
		uilabel.text = num.ToString();
		if (this.numberOfPossibleDraws - this.numberOfSelectedCards < 1)
		{
			// Init is the only place that clears this flag again.
			this.MarkAllAsChoosen = true;
		}
	}

	public void ShowNextDraw()
	{
		// Moves the timeline forward one day so tomorrow's draw sits in slot 4.
		int num = this.CurrentDay + 1;
		for (int i = 0; i < this.slots.Length; i++)
		{
			if (!(this.slots[i] == null))
			{
				this.slots[i].Init(i + num - 4, this.CurrentDay, num);
			}
		}
		if (this.nextLabel)
		{
			DateTime dateTime = NetworkManager.GetCurrentUTCTime();
			DateTime dateTime2 = dateTime.AddDays(1.0);
			// Subtracts the current hours and minutes from the same time tomorrow, giving the next
			// UTC midnight with the seconds kept: at 14:25:30 this is 00:00:30, so the label shows
			// 9h35m.
			DateTime dateTime3 = dateTime2.AddHours((double)(-(double)dateTime.Hour)).AddMinutes((double)(-(double)dateTime.Minute));
			TimeSpan timeToTomorrow = dateTime3.Subtract(dateTime);
			this.nextLabel.text = ToolKit.GetTimeAsString(timeToTomorrow);
		}
		base.StartCoroutine(this.ShowNextDrawCoRoutine());
	}

	private IEnumerator ShowNextDrawCoRoutine()
	{
		this.PlayAnimation("Daily_Card_Game_New_Cards_Close", true);
		yield return new WaitForSeconds(2f);
		// Stage 4: an overlay tap now closes the game early; otherwise Close runs after 10
		// seconds.
		this.OverlayClickHandler++;
		this.Invoke("Close", 10f);
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, true);
		}
		yield break;
	}

	private void Close()
	{
		this.CancelInvoke("Close");
		if (this.overlay)
		{
			NGUITools.SetActive(this.overlay, false);
		}
		base.StartCoroutine(this.GoodbyeCoRoutine());
	}

	private IEnumerator GoodbyeCoRoutine()
	{
		this.PlayAnimation("Daily_Card_Game_New_End", true);
		// Cleared before the panel is hidden, so the game is not offered again until something
		// else sets the flag.
		GameManager.Instance.IsCardGameAvailable = false;
		yield return new WaitForSeconds(0.4f);
		GUIManager.Instance.HideCurrentInGamePanel();
		yield break;
	}

	private void OverlayClicked(GameObject g)
	{
		// Any other counter value, such as 0 before the intro finishes, leaves the tap with no
		// effect.
		switch (this.OverlayClickHandler)
		{
		case 1:
			this.ExitIntro();
			break;
		case 2:
			this.ExitRewards();
			break;
		case 3:
			this.StartCardgame();
			break;
		case 4:
			this.Close();
			break;
		}
	}

	internal void PlayAnimation(string animName, bool isOneShot)
	{
		// With no Animator on this object, each stage still runs its timers but plays nothing.
		if (this.animator == null)
		{
			return;
		}
		this.animator.Play(animName);
	}

	internal int GetCardsLeftToDraw()
	{
		return this.numberOfPossibleDraws - this.numberOfSelectedCards;
	}

	public GameObject banner;

	public GameObject next;

	public GameObject cardGame;

	public GameObject rewards;

	public GameObject timelineBar;

	public GameObject overlay;

	public GameObject draws;

	public GameObject goodbye;

	public UILabel streakLabel;

	public UILabel dayLabel;

	public UILabel nextLabel;

	public UILabel drawsLabel;

	public UILabel buildingRewardName;

	public UILabel buildingRewardDescription;

	public UISprite buildingRewardSprite;

	public Card[] cards;

	public TimelineBarSlot[] slots;

	public GameObject rumRewardParticleRes;

	public GameObject goldRewardParticleRes;

	public GameObject skullRewardParticleRes;

	public GameObject boostRewardParticleRes;

	public GameObject jackpotRewardParticleRes;

	public UIAtlas marketAtlas;

	public UIAtlas miscAtlas;

	public UIAtlas guiAtlas;

	public Color highlightColor = Color.white;

	private Animator animator;

	private int numberOfPossibleDraws;

	private int numberOfSelectedCards;

	private int numberOfFlippedCards;

	private int CurrentDay;

	private bool MarkAllAsChoosen;

	private eBuildingType currentRewardBuilding;

	/// <summary>
	/// Stage counter read by OverlayClicked: 1 intro, 2 reward, 3 dealt cards, 4 closing. Only Init
	/// sets it back to 0.
	/// </summary>
	private int OverlayClickHandler;

	private bool cardsHaveFlipped;

	/// <summary>
	/// Percentage passed to every Card.Init; it is 0 until day 8 unless an earlier Init set it.
	/// </summary>
	private int increaser;

	/// <summary>
	/// One card's prize: the reward kind and its amount, as stored in
	/// DailyCardGameParams.CardRewards.
	/// </summary>
	public struct CardDetails
	{
		public CardRewards reward;

		public int amount;
	}
}
