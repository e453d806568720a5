/*
 * Drives the end-of-battle results panel: callers fill it through SetBattleResult, SetLoot,
 * SetNotoriety, SetChest and SetTitle. Enabling it runs OnEnable, which saves quest and leader
 * data, lays out damaged cards and star progress, and reports the result to RaidManager. Two
 * seconds later it swaps the text container for the loot container and the continue button. The
 * watch-ad button is shown only when ads are enabled, gold or rum reads as positive and no main
 * tutorial remains. A seen ad raises the battle-ad event, which hides that button and counts the
 * gold, rum and pearl labels up frame by frame. A single StringBuilder is reused for every signed
 * number label.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelConquered : MonoBehaviour
{
    [Header("Colors")]
    public Color _colorPositive = Color.green;
    public Color _colorZero = Color.white;
    public Color _colorNegative = Color.red;

    /// <summary>
    /// Set in OnEnable and cleared in OnDestroy, so it refers to the panel only after it has been
    /// enabled.
    /// </summary>
    public static PanelConquered instance;

    [Header("Title")]
    public UILabel labelTitle;
    public UILabel labelDescription;

    [Header("Loot")]
    public UISprite _gold;
    public UISprite _rum;
    public UISprite _pearl;
    public UISprite _brawlPoints;
    public UISprite _notoriety;
    public UILabel _goldLabel;
    public UILabel _rumLabel;
    public UILabel _pearlLabel;
    public UILabel _brawlPointsLabel;
    public UILabel _notorietyLabel;

    [Header("Chest")]
    public UISprite _chestImage;

    [Header("Containers")]
    public GameObject textContainer;
    public GameObject lootContainer;
    public GameObject button;
    public GameObject _notorietyInfo;

    [Header("Progress")]
    public UISprite[] _stars;
    public UILabel _progressLabel;

    [Header("Damaged cards")]
    public UIGrid _cardGrid;
    public GameObject damagedCardPrefab;
    public UILabel _cardsLabel;

    [Header("Ads")]
    public UILabel _watchAdLabel;
    public GameObject _watchAdButton;

    [Header("Misc")]
    public GameObject[] fireworks;
    public Animator _animator;

    /// <summary>
    /// Set by SetBattleResult and read in OnEnable for RaidManager.OnBattleWon, so the result must
    /// be set before the panel is enabled or false is reported.
    /// </summary>
    bool _playerWon = false;
    /// <summary>
    /// Shared buffer for all signed labels; each user resets Length to zero before appending.
    /// </summary>
    StringBuilder _stringBuilder = new StringBuilder();
    Chest _chest = null;

    public void Hide()
    {
        // Hides by zeroing every child panel's alpha rather than deactivating, so OnDisable does
        // not run and the event subscriptions stay in place.
        UIPanel[] panels = GetComponentsInChildren<UIPanel>();
        foreach (UIPanel panel in panels)
        {
            if (panel)
            {
                panel.alpha = 0f;
            }
        }
    }

    private void OnDestroy()
    {
        instance = null;
        RaidManager.onBattleAdSeen -= OnBattleAdSeen;

        if (button)
        {
            UIEventListener.Get(button).onClick -= OnButtonClicked;
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    private void OnDisable()
    {
        // Unsubscribing here pairs with the subscriptions in OnEnable, so disabling and enabling
        // again does not attach the handlers twice.
        RaidManager.onBattleAdSeen -= OnBattleAdSeen;

        if (button)
        {
            UIEventListener.Get(button).onClick -= OnButtonClicked;
        }
    }

    private void OnEnable()
    {
        instance = this;
        RaidManager.onBattleAdSeen += OnBattleAdSeen;

        if (lootContainer)
        {
            // Starting state is text visible with loot and button hidden; ShowLootDelayed reverses
            // this after two seconds.
            NGUITools.SetActive(lootContainer, false);
        }

        if (textContainer)
        {
            NGUITools.SetActive(textContainer, true);
        }

        if (button)
        {
            NGUITools.SetActive(button, false);
            UIEventListener.Get(button).onClick += OnButtonClicked;
        }

        // The label test relies on SetLoot having prefixed a '+' to a positive gold or rum amount,
        // so SetLoot must run before enabling for the button to appear here.
        if (_watchAdButton && AdController._showBattleEndAd && (_goldLabel.text.StartsWith("+", StringComparison.Ordinal) || _rumLabel.text.StartsWith("+", StringComparison.Ordinal)) && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            NGUITools.SetActive(_watchAdButton, true);

            if (_watchAdLabel)
            {
                _watchAdLabel.text = Language.Get("AD_BATTLE_END", "Text").Replace("{X}", AdController._battleEndPercentBonus.ToString());
            }
        }
        else
        {
            NGUITools.SetActive(_watchAdButton, false);
        }

        // The chest image is hidden here only when no chest was stored before enabling; a later
        // SetChest handles the image in ShowChestRoutine.
        if (chest == null && _chestImage)
        {
            NGUITools.SetActive(_chestImage.cachedGameObject, false);
        }
         
        MissionManager.Instance.SaveQuestsData(false);
        ShowDamagedCards();
        ShowProgress();
        LeaderManager.Instance.SaveLeaderData();
        StartCoroutine(ShowLootDelayed());
        RaidManager.Instance.OnBattleWon(_playerWon);
    }

    public Chest chest
    {
        get
        {
            return _chest;
        }
    }

    void StoreChest(Chest ip)
    {
        _chest = ip;
    }

    public void SetChest(Chest chest)
    {
        StoreChest(chest);

        if (this.chest != null)
        {
            StartCoroutine(ShowChestRoutine());
        }
    }

    IEnumerator ShowChestRoutine()
    {
        // After one frame, the image is hidden and given a sprite by chest type, and then the
        // animator's ShowChest trigger fires; RUBY and GOLD get their own sprites and every other
        // type, IRON and SKULL included, uses the base icon.
        yield return null;

        if (!_chestImage)
            yield break;

        // Hide in case it was on
        if (NGUITools.GetActive(_chestImage))
        {
            NGUITools.SetActive(_chestImage.cachedGameObject, false);
        }

        if (chest == null)
        {
            yield break;
        }

        switch (chest.ChestType)
        {
            case Chest.eChestType.RUBY:
                _chestImage.spriteName = "Icon_Chest_Third";
                break;
            case Chest.eChestType.GOLD:
                _chestImage.spriteName = "Icon_Chest_Second";
                break;
            case Chest.eChestType.IRON:
            case Chest.eChestType.SKULL:
            default:
                _chestImage.spriteName = "Icon_Chest";
                break;
        }

        if (_animator)
        {
            _animator.SetTrigger("ShowChest");
        }

        yield return null;
    }

    void ShowDamagedCards()
    {
        if (!damagedCardPrefab || !_cardGrid)
            return;

        Transform tr = _cardGrid.transform;
        int count = 0;

        // Only deck entries with a name, a matching player card and a positive damaged amount get
        // a tile; count then picks the label text below.
        for (int i = 0, max = CardManager.BattleDeck.Count; i < max; i++)
        {
            Tuple<eCardName, int> cardTuple = CardManager.BattleDeck[i];

            if (cardTuple == null || cardTuple.First == eCardName.NONE)
                continue;

            PlayerCard card = CardManager.GetPlayerCardWithName(cardTuple.First);

            if (card == null)
                continue;

            if (card.GetDamagedAmount() <= 0)
                continue;

            count++;

            GameObject go = Instantiate(damagedCardPrefab) as GameObject;
            Transform t = go.transform;
            t.parent = tr;
            t.ResetLocal();

            ProductItem item = go.GetComponent<ProductItem>();
            if (item)
            {
                item.Init(card.Name, card);
                item.interactable = false;
                // Tiles are display-only: not interactable, with a very large hold delay and
                // press-and-hold disabled.
                item.pressAndHoldDelay = 10000000;
                item.DisablePressAndHold();
            }
        }

        if (_cardsLabel)
        {
            _cardsLabel.text = count > 0 ? Language.Get("BATTLEEND_DAMAGEDCARDS", "Text") : Language.Get("BATTLEEND_NODAMAGEDCARDS", "Text");
        }
    }

    void ShowProgress()
    {
        int stars = RaidManager.Instance.GetEarnedStars();

        for (int i = 0; i < _stars.Length; ++i)
        {
            UISprite sprite = _stars[i];

            if (!sprite)
                continue;

            // Star i is shown when i is below the earned count: with 2 earned and 3 sprites, the
            // first two show and the third hides.
            NGUITools.SetActive(sprite.cachedGameObject, (i < stars));
        }

        if (_progressLabel)
        {
            _stringBuilder.Length = 0;
            // The destruction percentage is clamped, so 130 shows as 100% and -5 as 0%.
            _stringBuilder.AppendNumber(Mathf.Clamp(RaidManager.Instance.GetDestructionPercentage(), 0, 100));
            _stringBuilder.Append('%');
            _progressLabel.text = _stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Two seconds after enabling, swaps the text container for the loot container and reveals the
    /// continue button.
    /// </summary>
    IEnumerator ShowLootDelayed()
    {
        yield return new WaitForSeconds(2f);

        if (lootContainer)
        {
            NGUITools.SetActive(lootContainer, true);
        }

        if (textContainer)
        {
            NGUITools.SetActive(textContainer, false);
        }

        if (button)
        {
            NGUITools.SetActive(button, true);
        }
    }

    public void SetTitle(string title, string description, Color color)
    {
        if (labelTitle)
        {
            labelTitle.text = title;
            ((UIWidget)labelTitle).color = color;
        }

        if (labelDescription)
        {
            labelDescription.text = description;
        }
    }

    internal void SetLoot(int gold, int rum)
    {
        if (_goldLabel)
        {
            _stringBuilder.Length = 0;
            // Only positive amounts get a '+'; negatives carry their own minus sign, and zero
            // shows as 0 in the zero color. For example, 150 becomes +150 in the positive color.
            if (gold > 0)
            {
                _stringBuilder.Append('+');
            }
            _stringBuilder.AppendNumber(gold);
            _goldLabel.text = _stringBuilder.ToString();
            ((UIWidget)_goldLabel).color = gold == 0 ? _colorZero : (gold > 0 ? _colorPositive : _colorNegative);
        }

        if (_pearlLabel)
        {
            // Pearls come from RaidManager rather than from a parameter.
            int pearls = RaidManager.Instance.GetGemsLooted();

            _stringBuilder.Length = 0;
            if (pearls > 0)
            {
                _stringBuilder.Append('+');
            }
            _stringBuilder.AppendNumber(pearls);
            _pearlLabel.text = _stringBuilder.ToString();
            ((UIWidget)_pearlLabel).color = pearls == 0 ? _colorZero : (pearls > 0 ? _colorPositive : _colorNegative);
        }

        // Rum is shown only for regular PvP battles and brawl points only for brawl matches; for
        // any other attack type neither sprite is toggled here.
        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            if (_rum)
            {
                NGUITools.SetActive(_rum.cachedGameObject, true);
            }

            if (_rumLabel)
            {
                _stringBuilder.Length = 0;
                if (rum > 0)
                {
                    _stringBuilder.Append('+');
                }
                _stringBuilder.AppendNumber(rum);
                _rumLabel.text = _stringBuilder.ToString();
                ((UIWidget)_rumLabel).color = rum == 0 ? _colorZero : (rum > 0 ? _colorPositive : _colorNegative);
            }

            if (_brawlPoints)
            {
                NGUITools.SetActive(_brawlPoints.cachedGameObject, false);
            }
        }
        else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
        {
            if (_rum)
            {
                NGUITools.SetActive(_rum.cachedGameObject, false);
            }

            if (_brawlPoints)
            {
                NGUITools.SetActive(_brawlPoints.cachedGameObject, true);
            }

            if (_brawlPointsLabel)
            {
                int brawlPoints = RaidManager.Instance.GetBrawlPointsReward();

                _stringBuilder.Length = 0;
                if (brawlPoints > 0)
                {
                    _stringBuilder.Append('+');
                }
                _stringBuilder.AppendNumber(brawlPoints);
                _brawlPointsLabel.text = _stringBuilder.ToString();
                ((UIWidget)_brawlPointsLabel).color = brawlPoints == 0 ? _colorZero : (brawlPoints > 0 ? _colorPositive : _colorNegative);
            }
        }

        if (_watchAdButton)
        {
            // Same rule as in OnEnable but tested on the amounts themselves, so calling SetLoot
            // after the panel is enabled still updates the button.
            if (AdController._showBattleEndAd && (gold > 0 || rum > 0) && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            {
                NGUITools.SetActive(_watchAdButton, true);

                if (_watchAdLabel)
                {
                    _watchAdLabel.text = Language.Get("AD_BATTLE_END", "Text").Replace("{X}", AdController._battleEndPercentBonus.ToString());
                }
            }
            else
            {
                NGUITools.SetActive(_watchAdButton, false);
            }
        }
    }

    /// <summary>
    /// SetNotoriety and ShowNotorietyInfo are opposites: one shows the notoriety amount and hides
    /// the info object, the other does the reverse.
    /// </summary>
    internal void SetNotoriety(int notoriety)
    {
        if (_notorietyInfo)
        {
            NGUITools.SetActive(_notorietyInfo, false);
        }

        if (_notoriety)
        {
            NGUITools.SetActive(_notoriety.cachedGameObject, true);
        }

        if (_notorietyLabel)
        {
            _stringBuilder.Length = 0;
            if (notoriety > 0)
            {
                _stringBuilder.Append('+');
            }
            _stringBuilder.AppendNumber(notoriety);
            _notorietyLabel.text = _stringBuilder.ToString();
            ((UIWidget)_notorietyLabel).color = notoriety == 0 ? _colorZero : (notoriety > 0 ? _colorPositive : _colorNegative);
        }
    }

    internal void ShowNotorietyInfo()
    {
        if (_notoriety)
        {
            NGUITools.SetActive(_notoriety.cachedGameObject, false);
        }

        if (_notorietyInfo)
        {
            NGUITools.SetActive(_notorietyInfo, true);
        }
    }

    internal void SetBattleResult(bool didPlayerWin)
    {
        // Fireworks and the rating hook run only on a win; a loss just records false.
        _playerWon = didPlayerWin;

        if (didPlayerWin)
        {
            StartCoroutine(PlayFireworks());
        }

        if (didPlayerWin && UniRateListener.instance != null)
        {
            UniRateListener.instance.BattleWon();
        }
    }

    IEnumerator PlayFireworks()
    {
        if (fireworks != null)
        {
            float heightToDisplay = 974f;
            float widthToDisplay = 718f;

            // Twenty bursts spaced 0.3 to 0.6 s apart, each a random prefab destroyed after two
            // seconds; a null entry ends the sequence early.
            for (int i = 0; i < 20; i++)
            {
                GameObject loadedObject = fireworks[UnityEngine.Random.Range(0, fireworks.Length)];

                if (loadedObject == null)
                    break;

                GameObject go = Instantiate(loadedObject, Vector3.zero, Quaternion.identity) as GameObject;

                if (go)
                {
                    // The sign of the sine of a random angle gives a random plus or minus one, so
                    // bursts land on either side: height spans 0 to 974 and width 500 to 718 in
                    // either direction, in the panel's local units.
                    float height = Mathf.Sign(Mathf.Sin(UnityEngine.Random.Range(0f, Mathf.PI * 2f))) * UnityEngine.Random.Range(0f, heightToDisplay);
                    float width = Mathf.Sign(Mathf.Sin(UnityEngine.Random.Range(0f, Mathf.PI * 2f))) * UnityEngine.Random.Range(500f, widthToDisplay);

                    go.transform.parent = transform;
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = new Vector3(width, height, 0);

                    Destroy(go, 2f);
                }

                yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.6f));
            }
        }
    }

    void OnBattleAdSeen(int amountBonus, int percentBonus, int realPercentBonus)
    {
        if (_watchAdButton)
        {
            NGUITools.SetActive(_watchAdButton, false);
        }

        _goldLabel.color = Color.green;
        _rumLabel.color = Color.green;

        StartCoroutine(AnimateAdBonus(amountBonus, percentBonus, realPercentBonus));
    }

    /// <summary>
    /// Counts the labels up by re-parsing their current text each frame, so the animation starts
    /// from whatever SetLoot displayed; text that does not parse counts from zero.
    /// </summary>
    IEnumerator AnimateAdBonus(int amountBonus, int percentBonus, int realPercentBonus)
    {
        int currentGold = 0;
        int currentRum = 0;
        int currentPearls = 0;
        int sernum = 1;

        // Step size grows with the larger bonus, checked in rising order so the last match wins:
        // 250 gives a step of 11, 5000 gives 51, and anything above 10000 gives 101.
        if (amountBonus > 100 || percentBonus > 100)
        {
            sernum = 11;
        }
        
        if (amountBonus > 1000 || percentBonus > 1000)
        {
            sernum = 51;
        }

        if (amountBonus > 10000 || percentBonus > 10000)
        {
            sernum = 101;
        }

        // Runs until all three bonuses are used up; if none is positive, no frame runs and the
        // labels stay as they are.
        while (amountBonus > 0 || percentBonus > 0 || realPercentBonus > 0)
        {
            int.TryParse(_goldLabel.text, out currentGold);
            int.TryParse(_rumLabel.text, out currentRum);
            int.TryParse(_pearlLabel.text, out currentPearls);

            // Each frame adds one step, or the remainder when less is left: a gold bonus of 250
            // with step 11 takes 22 full steps (242) and a final 8, 23 frames in all.
            if (amountBonus <= sernum)
            {
                currentGold += amountBonus;
                amountBonus = 0;
            }
            else
            {
                currentGold += sernum;
                amountBonus -= sernum;
            }

            if (percentBonus <= sernum)
            {
                currentRum += percentBonus;
                percentBonus = 0;
            }
            else
            {
                currentRum += sernum;
                percentBonus -= sernum;
            }

            // Pearls always rise by one per frame, whatever the step size.
            if (realPercentBonus > 0)
            {
                currentPearls++;
                realPercentBonus--;
            }
            
            _goldLabel.text = currentGold.ToString();
            _rumLabel.text = currentRum.ToString();
            _pearlLabel.text = currentPearls.ToString();

            yield return null;
        }
    }

    void OnButtonClicked(GameObject go)
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        PirateEventCreator.FirstTimeExperience(39);
    }
}
