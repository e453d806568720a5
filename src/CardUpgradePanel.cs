/*
 * Drives the card level-up screen: it shows the card at its previous level, builds one row per
 * stat that changes between that level and the current one, then animates the card-amount bar
 * draining before revealing the new level. StartUpgrade stores the card name and starts the
 * DoUpdate coroutine, which calls SetupCard synchronously before its first yield. SetupCard
 * chooses the stat builders by card type, and each builder clones the hidden _info template
 * through CreateInfo into the shared _updateInfo list. The last row's OnUpdateOver event turns on
 * the confirm buttons, and confirming destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class CardUpgradePanel : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only if it still points at this panel, so a newer
	/// panel is not unregistered by an older one.
	/// </summary>
	public static CardUpgradePanel instance;

    [Header("Padding")]
    public float _infoPaddingY = -215.0f;
    /// <summary>
    /// Horizontal shift applied once, when the fourth row has been created, to start a second
    /// column.
    /// </summary>
    public float _infoPaddingX = 760f;

    /// <summary>
    /// Template row kept inactive; CreateInfo clones it and never shows it directly.
    /// </summary>
    public UpgradeInfo _info;

    [Header("Card")]
    public UISprite _cardIcon;
    public UISprite _cardFrame;
    public UILabel _cardName;

    public UIButton _panelButton;
    public UIButton _confirmButton;

    [Header("Card Amount")]
    public UIProgressBar _cardAmountBar;
    public UILabel _cardAmountLabel;
    public UISprite _cardUpgradeArrow;
    public UILabel _cardLevel;
    public UISprite _progressBarBorder;

    [Header("Sound Effects")]
    public AudioClip _cardDisplay;
    public AudioClip _cardLevelUp;
    public AudioClip _counter;

    /// <summary>
    /// Rows built for the current upgrade in creation order; the last entry's events and
    /// _updateFinished flag mark the end of the whole sequence.
    /// </summary>
    List<UpgradeInfo> _updateInfo = new List<UpgradeInfo>();
    eCardName _cardName_;

    [Header("Particles")]
    public GameObject cardLevelParticlePrefab;
    GameObject cardLevelParticle;
    public GameObject cardUpgradeParticlePrefab;
    GameObject cardUpgradeParticle;

    /// <summary>
    /// Running offsets for the next cloned row, relative to the template position.
    /// </summary>
    float padX = 0f;
    float padY = 0f;

    /// <summary>
    /// Looping counter sound; kept in a field so OnDestroy can stop it if the panel is removed
    /// mid-animation.
    /// </summary>
    AudioSource _counterAudio;

    void Awake()
    {
        instance = this;
        if (_info)
        {
            // The template row starts hidden so that only its clones appear.
            NGUITools.SetActive(_info.gameObject, false);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            if (_counterAudio)
            {
                _counterAudio.Stop();
            }
        }
    }

    internal void StartUpgrade(eCardName cardName)
    {
        // The confirm button stays hidden until ActivateCardButton runs after the rows finish, or
        // at once if there are no rows.
        NGUITools.SetActive(_confirmButton.gameObject, false);

        if (AudioManager.sharedInstance)
            if (_cardDisplay)
                AudioManager.sharedInstance.PlaySound(_cardDisplay.name, true);

        _cardName_ = cardName;

        // DoUpdate runs SetupCard before its first yield, so the rows and _updateInfo are filled
        // by the time this call returns.
        StartCoroutine(DoUpdate());

        if (_cardLevel)
        {
            cardLevelParticle = InstantiateParticle(cardLevelParticlePrefab, _cardLevel.transform.position);
        }

        if (_cardIcon)
        {
            cardUpgradeParticle = InstantiateParticle(cardUpgradeParticlePrefab, _cardIcon.transform.position);
        }

        // Only the upgrade particle plays now; the level particle waits until the countdown in
        // DoUpdate ends.
        ShowUpgradeParticles();
    }

    /// <summary>
    /// Pauses two seconds on the old-level view, starts the first row's change, drains the amount
    /// bar from requirement to zero over 1.5 unscaled seconds, then shows the new level and keeps
    /// the counter sound running until the last row reports it is finished.
    /// </summary>
    IEnumerator DoUpdate()
    {
        SetupCard();

        yield return Yielders.Get(2.0f);

        if (_updateInfo.Count > 0)
        {
            UpgradeInfo info = _updateInfo[0];
            if (info != null)
            {
                // Only the first row is started here; the remaining rows are handed off through
                // the Init chain built in CreateInfo.
                info.ApplyChanges();
            }
        }

        int level = CardManager.GetPlayerCardLevel(_cardName_);
        int requirement = CardManager.GetLevelAmountRequirement(_cardName_, level);

        float val = requirement;
        float duration = 1.5f;
        // With duration 1.5, time grows by about 0.667 per unscaled second and reaches 1 after 1.5
        // seconds, where Lerp clamps and val becomes exactly 0, ending the loop.
        float step = 1.0f / duration;
        float time = 0.0f;

        if (_counter)
        {
            // The source returned by NGUITools.PlaySound is stopped and restarted as a looping
            // clip at double pitch, so the tick repeats for the whole countdown.
            _counterAudio = NGUITools.PlaySound(_counter);
            if (_counterAudio != null)
            {
                _counterAudio.Stop();
                _counterAudio.loop = true;
                _counterAudio.pitch = 2;
                _counterAudio.clip = _counter;
                _counterAudio.Play();
            }
        }

        // If requirement is 0, val starts at 0 and the loop is skipped, so the division by
        // requirement below never runs with a zero divisor.
        while (val > 0.0f)
        {
            // Example: requirement 10 at time 0.75 gives val 5, fill 0.5 and the label "5/10".
            val = Mathf.Lerp(requirement, 0.0f, time);
            float p = val / requirement;
            SetCardAmountValue(p, Mathf.RoundToInt(val), requirement);
            time += step * Time.unscaledDeltaTime;
            yield return null;
        }

        // Forces the final state exactly, since the last frame of the loop may have drawn a value
        // slightly above zero.
        SetCardAmountValue(0.0f, 0, requirement);
        SetUpgradeArrowActive(false);

        if (_cardLevel)
        {
            // Shows the current level; SetupCard showed level - 1 before the countdown.
            _cardLevel.text = Language.Get("CARD_LEVEL", "Cards").Replace("{X}", level.ToString());
            _cardLevel.color = new Color32(69, 220, 4, 255);

			ShowLevelUpParticles();
        }

		if (AudioManager.sharedInstance && _cardLevelUp)
			AudioManager.sharedInstance.PlaySound(_cardLevelUp.name, true);

		// Waits for the last row, not the first, because that row finishes the chained sequence;
		// with no rows the wait is skipped.
		while(_updateInfo.Count > 0 && !_updateInfo[_updateInfo.Count - 1]._updateFinished)
			yield return null;

		if(_counterAudio != null)
		{
			_counterAudio.Stop();
			_counterAudio = null;
		}
    }

    /// <summary>
    /// Replaces the panel button's skip handler from SetupCard so that both the panel and the
    /// confirm button now close the panel.
    /// </summary>
    void ActivateCardButton()
    {
        // Clearing first keeps the skip handler from firing together with the confirm handler on
        // the same click.
        _panelButton.onClick.Clear();
        EventDelegate ed = new EventDelegate(OnCardConfirm);

        _panelButton.onClick.Add(ed);
        NGUITools.SetActive(_confirmButton.gameObject, true);
        _confirmButton.onClick.Clear();
        _confirmButton.onClick.Add(ed);
    }

    void OnCardConfirm()
    {
        if (_updateInfo.Count > 0)
        {
            _updateInfo[_updateInfo.Count - 1].OnUpdateOver -= OnCardConfirm;
        }

        _panelButton.onClick.Clear();
        _confirmButton.onClick.Clear();
        // Destroying the panel also runs OnDestroy, which releases the singleton reference and
        // stops the counter sound.
        Destroy(gameObject);
    }

    void SetupCard()
    {
        // Until ActivateCardButton replaces it, tapping the panel applies every row's changes at
        // once and then removes itself, so it acts only once.
        EventDelegate ed = new EventDelegate(delegate
        {
            for (int i = 0; i < _updateInfo.Count; i++)
            {
                UpgradeInfo info = _updateInfo[i];
                info.ApplyChanges();
            }
            _panelButton.onClick.Clear();
        });

        _panelButton.onClick.Add(ed);


        // Empties the rows from any earlier run before SetupCardType adds new ones.
        _updateInfo.Clear();

        // Cards without data fall back to common-rarity art.
        eCardRarity rarity = CardManager.GetCardDataWithName(_cardName_) == null ? eCardRarity.COMMON : CardManager.GetCardDataWithName(_cardName_).Rarity;

        _cardIcon.spriteName = CardManager.GetCardSprite(_cardName_);
        _cardFrame.spriteName = CardManager.GetCardBackground(rarity);
        if (_progressBarBorder != null)
            _progressBarBorder.spriteName = CardManager.GetCardProgressBarBackground(rarity);

        _cardName.text = Language.Get("CARD_" + _cardName_.ToString(), "Cards");

        int level = CardManager.GetPlayerCardLevel(_cardName_);

        int requirement = CardManager.GetLevelAmountRequirement(_cardName_, level);
        // The bar starts full, for example "10/10", before DoUpdate drains it.
        SetCardAmountValue(1.0f, requirement, requirement);
        SetUpgradeArrowActive(true);

        // The stored player level is treated as the level just reached, so the panel first shows
        // the one before it.
        _cardLevel.text = Language.Get("CARD_LEVEL", "Cards").Replace("{X}", (level - 1).ToString());

        SetupCardType();

        // If no stat changed, no row will raise OnUpdateOver, so the buttons are activated at
        // once.
        if (_updateInfo.Count > 0)
        {
            _updateInfo[_updateInfo.Count - 1].OnUpdateOver += ActivateCardButton;
        }
        else
        {
            ActivateCardButton();
        }
    }

    void SetCardAmountValue(float val, int amount, int requirement)
    {
        _cardAmountBar.value = val;
        _cardAmountLabel.text = amount.ToString() + "/" + requirement.ToString();

        // Gray-blue once the bar is empty and green while any amount remains; the arrow and the
        // bar fill always share the color.
        Color32 arrowColor = val <= 0.0f ? new Color32(76, 126, 133, 255) : new Color32(69, 220, 4, 255);
        _cardUpgradeArrow.color = arrowColor;
        _cardAmountBar.foregroundWidget.color = arrowColor;
    }

    void SetUpgradeArrowActive(bool active)
    {
        // Skips the call when the arrow already has the wanted state, and does nothing when no
        // arrow is assigned.
        if (_cardUpgradeArrow)
            if (NGUITools.GetActive(_cardUpgradeArrow.gameObject) != active)
                NGUITools.SetActive(_cardUpgradeArrow.gameObject, active, true);
    }

    #region UpgradeInfo
    UpgradeInfo CreateInfo(string name, float old, float difference, UpgradeInfo.ValueType type)
    {
        UpgradeInfo info = CreateInfo();

        info.SetValue(name, old, difference, type);

        return info;
    }

    UpgradeInfo CreateInfo(string name, int old, int difference, UpgradeInfo.ValueType type)
    {
        UpgradeInfo info = CreateInfo();

        info.SetValue(name, old, difference, type);

        return info;
    }

    UpgradeInfo CreateInfo(string name, string format, int old, int difference)
    {
        UpgradeInfo info = CreateInfo();

        info.SetStringValue(name, format, old, difference);

        return info;
    }

    /// <summary>
    /// Clones the template under the same parent, offsets it by the running padding and links it to
    /// the previous row through Init before adding it to _updateInfo.
    /// </summary>
    UpgradeInfo CreateInfo()
    {
        // Without a template no row is created and null is returned.
        if (!_info) return null;

        GameObject duplicate = Instantiate(_info.gameObject) as GameObject;
        NGUITools.SetActive(duplicate, true);
        // Passing false keeps the template's local position, scale and rotation, so the padding
        // offset is applied in the parent's space.
        duplicate.transform.SetParent(_info.transform.parent, false);

        Vector3 pos = duplicate.transform.localPosition;
        pos.x = pos.x + padX;
        pos.y = pos.y + padY;
        duplicate.transform.localPosition = pos;

        UpgradeInfo duplicateInfo = duplicate.GetComponent<UpgradeInfo>();

        if (_updateInfo.Count > 0)
        {
            duplicateInfo.Init(_updateInfo[_updateInfo.Count - 1]);
        }

        _updateInfo.Add(duplicateInfo);

        // Rows one to four are placed at padY 0, -215, -430 and -645 with the default padding;
        // after the fourth, padX moves right by _infoPaddingX and padY is reset before the usual
        // step is added.
        if (_updateInfo.Count == 4)
        {
            padX += _infoPaddingX;
            padY = 0f;
        }

        padY += _infoPaddingY;

        return duplicateInfo;
    }
    #endregion

    void SetupCardType()
    {
        CardData card = CardManager.GetCardDataWithName(_cardName_);

        // Card types other than the three listed produce no rows.
        switch (card.GetCardType())
        {
            case eCardType.UNIT:
                SetupUnitCard();
                break;
            case eCardType.LEADER:
                SetupLeaderCard();
                break;
            case eCardType.POWERUP:
                SetupPowerupCard();
                break;
        }
    }

    void SetupDamage(int currentDamage, int newDamage)
    {
        string name = Language.Get("CARD_DAMAGE", "Cards");

        // Only the difference is passed on, with the old value; an unchanged stat creates no row.
        // The other single-stat builders below follow the same rule.
        int val = newDamage - currentDamage;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentDamage, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Attack_128px");
        }
    }

    void SetupHealing(int currentHealing, int newHealing)
    {
        string name = Language.Get("CARD_HEALING", "Cards");
        int val = newHealing - currentHealing;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentHealing, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Heal_128");
        }
    }

    void SetupHitpoints(int currentHitpoints, int newHitpoints)
    {
        string name = Language.Get("CARD_HITPOINTS", "Cards");
        int val = newHitpoints - currentHitpoints;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentHitpoints, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Hitpoints_128px");
        }
    }

    void SetupCooldown(int currentCooldown, int newCooldown)
    {
        string name = Language.Get("CARD_COOLDOWN", "Cards");
        int val = newCooldown - currentCooldown;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentCooldown, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Sandtimer_128px");
        }
    }

    void SetupUses(int currentUses, int newUses)
    {
        string name = Language.Get("CARD_USE_AMOUNT", "Cards");
        int val = newUses - currentUses;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentUses, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Card_Fan_Faced");
        }
    }

    void SetupRange(int currentRange, int newRange)
    {
        string name = Language.Get("CARD_RANGE", "Cards");
        int val = newRange - currentRange;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentRange, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Range_128px");
        }
    }

    void SetupRadius(int currentRadius, int newRadius)
    {
        string name = Language.Get("CARD_RADIUS", "Cards");
        int val = newRadius - currentRadius;

        if (val != 0)
        {
            UpgradeInfo info = CreateInfo(name, currentRadius, val, UpgradeInfo.ValueType.INT);
            info.SetIcon("Radius_128");
        }
    }

    void SetupAura(int currentValue, int newValue)
    {
        string name = Language.Get("CARD_AURA", "Cards");
        int val = newValue - currentValue;

        if (val != 0)
        {
            // The format carries the {X} placeholder that SetStringValue fills; the value is
            // already a percentage from SetupLeaderCard.
            UpgradeInfo info = CreateInfo(name, "{X}%", currentValue, val);
            info.SetIcon("Aura_128px");
        }
    }

    /// <summary>
    /// Compares two spawn lists by count per unit type and adds one row for each type whose count
    /// changes.
    /// </summary>
    void SetupUnitSpawn(List<UnitTypes> currentUnits, List<UnitTypes> newUnits)
    {
        // Counts are kept in order of first appearance. Example: current A, A, B and new A, B, B,
        // C give current counts A2, B1 and new counts A1, B2, C1.
        List<Tuple<UnitTypes, int>> currentUnitCounts = new List<Tuple<UnitTypes, int>>();

        for (int i = 0; i < currentUnits.Count; i++)
        {
            UnitTypes currentUnit = currentUnits[i];
            bool found = false;
            for (int j = 0; j < currentUnitCounts.Count; j++)
            {
                Tuple<UnitTypes, int> currentUnitCount = currentUnitCounts[j];
                if (currentUnitCount.First == currentUnit)
                {
                    found = true;
                    currentUnitCount.Second++;
                    break;
                }
            }

            if (!found)
            {
                currentUnitCounts.Add(new Tuple<UnitTypes, int>(currentUnit, 1));
            }
        }

        List<Tuple<UnitTypes, int>> newUnitCounts = new List<Tuple<UnitTypes, int>>();

        for (int i = 0; i < newUnits.Count; i++)
        {
            UnitTypes currentUnit = newUnits[i];
            bool found = false;
            for (int j = 0; j < newUnitCounts.Count; j++)
            {
                Tuple<UnitTypes, int> newUnitCount = newUnitCounts[j];
                if (newUnitCount.First == currentUnit)
                {
                    found = true;
                    newUnitCount.Second++;
                    break;
                }
            }

            if (!found)
            {
                newUnitCounts.Add(new Tuple<UnitTypes, int>(currentUnit, 1));
            }
        }

        Dictionary<UnitTypes, int> unitDiff = new Dictionary<UnitTypes, int>();

        //Fetch differences
        for (int i = 0; i < currentUnitCounts.Count; i++)
        {
            Tuple<UnitTypes, int> currentCount = currentUnitCounts[i];

            int newCount = 0;

            for (int j = 0; j < newUnitCounts.Count; j++)
            {
                Tuple<UnitTypes, int> newCardCount = newUnitCounts[j];
                if (newCardCount.First != currentCount.First)
                {
                    continue;
                }

                newCount = newCardCount.Second;
            }

            // In the example above, A gets -1 and B gets +1; a type missing from the new list gets
            // minus its old count.
            int val = newCount - currentCount.Second;
            unitDiff.Add(currentCount.First, val);
        }

        //Add new units
        for (int i = 0; i < newUnitCounts.Count; i++)
        {
            Tuple<UnitTypes, int> newCount = newUnitCounts[i];

            // Types present only in the new list, such as C with 1, are recorded with their full
            // new count.
            if (!unitDiff.ContainsKey(newCount.First))
            {
                unitDiff.Add(newCount.First, newCount.Second);
            }
        }

        StringBuilder sb = new StringBuilder();

        // Types present at the current level produce a row first. Types that appear only at the new
        // level, like C above, follow with an old count of 0. Types whose count is
        // unchanged are skipped.
        for (int i = 0; i < currentUnitCounts.Count; i++)
        {
            Tuple<UnitTypes, int> currentCount = currentUnitCounts[i];
            int val;
            if (!unitDiff.TryGetValue(currentCount.First, out val) || val == 0)
            {
                continue;
            }

            // Reuses one builder for every row; resetting its length clears the previous row's
            // text.
            sb.Length = 0;
            sb.Append("{X}x ").Append(Language.Get(currentCount.First.ToString(), "Units"));

            // Keeps the {X} placeholder for SetStringValue, followed by the localized unit name,
            // such as "{X}x Archer".
            UpgradeInfo info = CreateInfo(Language.Get("CARD_UNITS", "Cards"), sb.ToString(), currentCount.Second, val);

            info.SetIcon("Units_128px");
        }

        for (int i = 0; i < newUnitCounts.Count; i++)
        {
            Tuple<UnitTypes, int> newCount = newUnitCounts[i];
            bool existed = false;
            for (int j = 0; j < currentUnitCounts.Count; j++)
            {
                if (currentUnitCounts[j].First == newCount.First)
                {
                    existed = true;
                    break;
                }
            }

            // Types present at the current level were already handled in the loop above.
            if (existed)
            {
                continue;
            }

            sb.Length = 0;
            sb.Append("{X}x ").Append(Language.Get(newCount.First.ToString(), "Units"));

            UpgradeInfo info = CreateInfo(Language.Get("CARD_UNITS", "Cards"), sb.ToString(), 0, newCount.Second);

            info.SetIcon("Units_128px");
        }
    }

    void SetupUnitCard()
    {
        int level = CardManager.GetPlayerCardLevel(_cardName_);
        // The cast requires the data to be a UnitCardData; SetupCardType only calls this method
        // for UNIT cards.
        UnitCardData data = (UnitCardData)CardManager.GetCardDataWithName(_cardName_);

        // Each stat is read at level - 1 and at level, matching the levels that SetupCard and
        // DoUpdate show.
        int currentDamage = data.GetDamage(level - 1);
        int newDamage = data.GetDamage(level);
        SetupDamage(currentDamage, newDamage);

        int currentHealing = data.GetHealing(level - 1);
        int newHealing = data.GetHealing(level);
        SetupHealing(currentHealing, newHealing);

        int currentHitpoints = data.GetHitPoints(level - 1);
        int newHitpoints = data.GetHitPoints(level);
        SetupHitpoints(currentHitpoints, newHitpoints);

        List<UnitTypes> currentUnits = data.GetUnits(level - 1);
        List<UnitTypes> newUnits = data.GetUnits(level);
        SetupUnitSpawn(currentUnits, newUnits);
    }

    void SetupLeaderCard()
    {
        int level = CardManager.GetPlayerCardLevel(_cardName_);
        LeaderCardData data = (LeaderCardData)CardManager.GetCardDataWithName(_cardName_);

        int currentDamage = data.GetDamage(level - 1);
        int newDamage = data.GetDamage(level);
        SetupDamage(currentDamage, newDamage);

        int currentHealing = data.GetHealing(level - 1);
        int newHealing = data.GetHealing(level);
        SetupHealing(currentHealing, newHealing);

        int currentHitpoints = data.GetHitPoints(level - 1);
        int newHitpoints = data.GetHitPoints(level);
        SetupHitpoints(currentHitpoints, newHitpoints);

        // Aura factors are turned into whole percentages, rounding up: for example 0.25 becomes
        // 25.
        int currentAura = Mathf.CeilToInt(data.GetAuraEffect(level - 1) * 100);
        int newAura = Mathf.CeilToInt(data.GetAuraEffect(level) * 100);
        SetupAura(currentAura, newAura);
    }

    void SetupPowerupCard()
    {
        int level = CardManager.GetPlayerCardLevel(_cardName_);
        PowerupCardData data = (PowerupCardData)CardManager.GetCardDataWithName(_cardName_);

        int currentDamage = data.GetDamage(level - 1);
        int newDamage = data.GetDamage(level);
        SetupDamage(currentDamage, newDamage);

        int currentHealing = data.GetHealing(level - 1);
        int newHealing = data.GetHealing(level);
        SetupHealing(currentHealing, newHealing);

        int currentCooldown = data.GetCooldown(level - 1);
        int newCooldown = data.GetCooldown(level);
        SetupCooldown(currentCooldown, newCooldown);

        // The powerup type is read at the new level only and is used to look up stats for both
        // levels.
        PowerupType powerup = data.GetPowerup(level);
        int currentPowerupLevel = data.GetPowerupLevel(level - 1);
        int newPowerupLevel = data.GetPowerupLevel(level);

        PowerUpStat currentPowerupStats = UnitManager.Instance.GetConsumableStats(powerup, currentPowerupLevel);
        PowerUpStat newPowerupStats = UnitManager.Instance.GetConsumableStats(powerup, newPowerupLevel);

        // A missing stat entry counts as radius 0; an area of 2.3 is shown as 3.
        int currentRadius = currentPowerupStats == null ? 0 : Mathf.CeilToInt(currentPowerupStats.areaOfEffect);
        int newRadius = newPowerupStats == null ? 0 : Mathf.CeilToInt(newPowerupStats.areaOfEffect);
        SetupRadius(currentRadius, newRadius);

        int currentAmount = data.GetAmount(level - 1);
        int newAmount = data.GetAmount(level);
        SetupUses(currentAmount, newAmount);
    }

    #region ParticleSFX
    public void ShowUpgradeParticles()
    {
        if (cardUpgradeParticle == null)
        {
            return;
        }

        StartCoroutine(ShowParticle(cardUpgradeParticle, 2f));
    }

    public void ShowLevelUpParticles()
    {
        if (cardLevelParticle == null)
        {
            return;
        }

        StartCoroutine(ShowParticle(cardLevelParticle, 2f));
    }

    /// <summary>
    /// Shows the particle object for the given seconds and then hides it again; a destroyed or null
    /// object is ignored.
    /// </summary>
    IEnumerator ShowParticle(GameObject p, float delay)
    {
        if (p)
        {
            NGUITools.SetActive(p, true);
            yield return new WaitForSeconds(delay);
            NGUITools.SetActive(p, false);
        }
    }

    /// <summary>
    /// Creates a hidden particle under this panel at the given world position, or returns null when
    /// no prefab is assigned.
    /// </summary>
    GameObject InstantiateParticle(GameObject particleBase, Vector3 worldPos)
    {
        if (particleBase == null)
        {
            return null;
        }
        GameObject particle = Instantiate(particleBase) as GameObject;
        if (particle != null)
        {
            // Setting the parent through transform.parent keeps the world transform, and the
            // position is set explicitly right after.
            particle.transform.parent = this.transform;
            particle.transform.position = worldPos;
            NGUITools.SetActive(particle, false);
            // Applies a uniform scale of 768 after parenting, overriding the scale carried over
            // from the prefab.
            particle.transform.localScale = new Vector3(768, 768, 768);
        }
        return particle;
    }
    #endregion
}
