/*
 * Builds and runs the in-battle card bar: on enable it turns each battle-deck entry into a card
 * button, parents it under the unit, leader or powerup grid, and keeps the buttons that pass setup
 * in cards. Selection handlers track one selected button in m_lastSelectedLeaderButton and raise
 * and enlarge the cards that match the current squad selection; selecting a powerup card saves and
 * clears the squad selection, which deselecting that card restores. Dragging a card shows a
 * floating indicator that follows the touch, keeps the RTS camera frozen while the static
 * m_dragging flag is set, and runs a coroutine that moves a range disc along the ground and
 * highlights the closest building. SquadManager events keep the select-all button in step with the
 * squad count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleControl : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of a powerup type with its button prefab; Awake copies the list into
    /// itemButtonResourcesMap with Dictionary.Add, so two entries with the same type throw there.
    /// </summary>
    [Serializable]
    public struct ConsumableButtonPrefab
    {
        public PowerupType type;
        public GameObject prefab;
    }

    public SquadBuilder builder;
    public UIGrid leaderGrid;
    public UIGrid powerupGrid;
    public UIGrid unitGrid;
    public SquadSelectAllButton selectAllButton;
    public UIPanel panel;
    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static BattleControl Instance;
    public List<ConsumableButtonPrefab> itemButtonResources;
    /// <summary>
    /// Lookup from powerup type to prefab, built in Awake and read by CreateCards and
    /// AddTutorialButtons.
    /// </summary>
    private Dictionary<PowerupType, GameObject> itemButtonResourcesMap;
    /// <summary>
    /// Every card button that survived setup; DestroyGrid destroys and empties it, and the
    /// selection code walks it in order.
    /// </summary>
    private readonly List<BattleCardButton> cards = new List<BattleCardButton>();
    public GameObject dragIndicator;
    public UISprite dragIndicatorCardSprite;
    public UISprite dragIndicatorCardBackgroundSprite;
    public GameObject dragIndicatorDropPosition;
    public GameObject squadButtonResource;

    /// <summary>
    /// Only read in this class: Update and LateUpdate freeze the camera while it is true, and the
    /// range coroutine keeps running until it turns false.
    /// </summary>
    internal static bool m_dragging;
    internal static bool referenceRangeDrawing;

    /// <summary>
    /// The one selected card button of any type (leader, unit or powerup), or null when nothing is
    /// selected.
    /// </summary>
    private BattleCardButton m_lastSelectedLeaderButton;
    /// <summary>
    /// Lazily computed once by SetDraggingMinHeight; 0 means it has not been computed yet.
    /// </summary>
    private float m_DraggingMinHeight;
    /// <summary>
    /// False while the indicator may only slide vertically from its card; latched true once the
    /// drag rises past m_DraggingMinHeight, after which it follows the touch freely and is tilted.
    /// </summary>
    private bool m_DragIndicatorFree;
    private Vector3 m_DragIndicatorTouchPosition;
    /// <summary>
    /// Squad selection saved when a powerup card is selected, restored and cleared when that card
    /// is deselected.
    /// </summary>
    private List<Squad> m_lastSelectedSquads;
    /// <summary>
    /// Drag state from the previous Update, so the camera is unfrozen once, on the first frame
    /// after dragging ends, and is otherwise left alone.
    /// </summary>
    private bool m_draggingOld;
    private PlayerCard m_DragIndicatorPlayerCard;
    private UISprite m_DragIndicatorOldCard;
    private Color m_DragIndicatorOldCardColor = Color.white;
    /// <summary>
    /// Shared by all instances and created only on the first run of UpdateReferencePlane.
    /// </summary>
    protected static GameObject referencePlane;
    private static Material m_referenceBase;

    [NonSerialized]
    public float currentRange = 1f;
    private Vector3 m_DragIndicatorOffset = Vector3.zero;
    private Vector3 m_DragIndicatorOriginPoint = Vector3.zero;

    /// <summary>
    /// True as soon as one card is not dead; an empty list gives false.
    /// </summary>
    public bool CardsAlive
    {
        get
        {
            for (int i = 0, c = cards.Count; i < c; i++)
            {
                BattleCardButton card = cards[i];
                if (!card.isDead)
                {
                    return true;
                }
            }

            return false;
        }
    }

    private void Awake()
    {
        _isInitialized = false;
        // Set before anything else so code reacting to this object's startup can already reach it.
        Instance = this;

        if (builder == null)
        {
            builder = GetComponent<SquadBuilder>();
        }

        if (leaderGrid)
        {
            leaderGrid.animateSmoothly = false;
        }

        if (powerupGrid)
        {
            powerupGrid.animateSmoothly = false;
        }

        if (unitGrid)
        {
            unitGrid.animateSmoothly = false;
        }

        // Rebuilt on every Awake; a duplicate powerup type in itemButtonResources makes Add throw
        // and stops the rest of Awake.
        itemButtonResourcesMap = new Dictionary<PowerupType, GameObject>();
        foreach (ConsumableButtonPrefab button in itemButtonResources)
        {
            itemButtonResourcesMap.Add(button.type, button.prefab);
        }
    }

    private void OnEnable()
    {
        _isInitialized = false;
        // Each OnEnable subscribes once and OnDisable unsubscribes, so the handlers are never
        // attached twice.
        SquadManager.SquadSpawned += HandleCardsSelectionEvent;
        SquadManager.SquadRemoved += SquadRemovedHandler;
        // Hidden until a selection with more than one squad shows it again.
        ShowSelectAllButton(false);

        //a restarted level may end up in the player stronghold
        if (GameManager.Instance.IsInPlayerStronghold() == false)
        {
            InitGrid();
        }
        // Hides any indicator left visible from a drag that was interrupted by disabling.
        RemoveDragIndicator();
    }

    private void OnDisable()
    {
        // Buttons are destroyed so the next OnEnable builds a fresh set.
        DestroyGrid();
        SquadManager.SquadSpawned -= HandleCardsSelectionEvent;
        SquadManager.SquadRemoved -= SquadRemovedHandler;
    }

    internal void SquadDeselectedHandler()
    {
        // Passing null clears whatever card is remembered, whatever its type.
        SelectSquadCardButton(null);
    }

    internal bool IsSelectedCardButton(BattleCardButton cardButton)
    {
        // Either side being null gives false, so two nulls never count as a match.
        if (m_lastSelectedLeaderButton == null || cardButton == null)
        {
            return false;
        }
        return m_lastSelectedLeaderButton == cardButton;
    }

    internal void SquadSelectedHandler(BattleCardButton srcCardButton)
    {
        // Only a different previous card is deactivated; selecting the same button again leaves it
        // active.
        if (m_lastSelectedLeaderButton != null && m_lastSelectedLeaderButton != srcCardButton)
        {
            if (m_lastSelectedLeaderButton.squadButton != null)
            {
                m_lastSelectedLeaderButton.squadButton.Deactivate();
            }
            m_lastSelectedLeaderButton.Deactivate();
        }

        m_lastSelectedLeaderButton = srcCardButton;
        if (srcCardButton != null)
        {
            // A powerup card: the current squads are saved and deselected so none stay selected
            // while the powerup is aimed.
            if (srcCardButton.itemButton != null)
            {
                //powerup card selected
                SquadManager.Instance.SaveSquadSelection(out m_lastSelectedSquads);
                SquadManager.Instance.ClearSelection();
            }
        }

        // True makes HandleCardSelection keep this clicked card raised even though no squad of its
        // own is selected.
        HandleCardSelection(true);
    }

    internal void SelectSquadCardButton(BattleCardButton srcCardButton)
    {
        if (m_lastSelectedLeaderButton != null)
        {
            // The remembered card is deactivated only for a null request or a repeat of the same
            // button; a different button leaves its visuals untouched, yet the selection below is
            // cleared either way.
            if (srcCardButton == null || m_lastSelectedLeaderButton == srcCardButton)
            {
                if (m_lastSelectedLeaderButton.squadButton != null)
                {
                    m_lastSelectedLeaderButton.squadButton.Deactivate();
                }
                m_lastSelectedLeaderButton.Deactivate();
            }
        }

        m_lastSelectedLeaderButton = null;
        if (srcCardButton != null)
        {
            // Only a powerup card restores squads, and only if a saved list exists; the list is
            // consumed so it cannot be restored twice.
            if (srcCardButton.itemButton != null && m_lastSelectedSquads != null)
            {
                //deselect powerup card
                SquadManager.Instance.SelectSquads(m_lastSelectedSquads, false);
                m_lastSelectedSquads = null;
            }
        }

        HandleCardSelection(false);
    }

    internal void HandleCardsSelectionEvent()
    {
        HandleCardSelection(false);
    }

    internal void HandleCardsDeselection()
    {
        // HandleCardSelection may assign m_lastSelectedLeaderButton, so the reset to null has to
        // come after it.
        HandleCardSelection(false);
        m_lastSelectedLeaderButton = null;
    }

    internal void HandleCardSelection(bool pendingInstantiation)
    {
        // In mode false a card is raised when its squad is selected; in mode true only the
        // remembered card with a player card is raised. && binds tighter than ||, so the test is
        // one case or the other. A raised card also becomes m_lastSelectedLeaderButton, so with
        // two selected squads the later card in the list ends up remembered.
        for (int i = 0; i < cards.Count; i++)
        {
            BattleCardButton cardButton = cards[i];
            if (!pendingInstantiation && cardButton.squadButton != null && SquadManager.Instance.IsSelected(cardButton.squadButton.m_Squad) ||
                pendingInstantiation && cardButton.GetPlayerCard() != null && m_lastSelectedLeaderButton == cardButton)	//keep selection of the last card interacted. Needed for powerups!
            {

                m_lastSelectedLeaderButton = cardButton;

                if (cardButton.highlight)
                {
                    NGUITools.SetActive(cardButton.highlight.cachedGameObject, true);
                }

                // Skipped in pending mode because a powerup card has no squad whose color could be
                // read.
                if (!pendingInstantiation && cardButton.m_HPBarSquadColor != null) 
                {
                    cardButton.m_HPBarSquadColor.color = cardButton.squadButton.m_Squad.SquadColor;
                }
                // Raised cards sit at local y 100 and scale 1.1; all others drop back to y 0 and
                // scale 1.
                Vector3 position = cardButton.transform.localPosition;
                position.y = 100f;
                cardButton.transform.localPosition = position;
                cardButton.transform.localScale = new Vector3(1.1f, 1.1f);

            }
            else
            {
                if (cardButton.highlight)
                {
                    NGUITools.SetActive(cardButton.highlight.gameObject, false);
                }
                Vector3 position = cardButton.transform.localPosition;
                position.y = 0f;
                cardButton.transform.localPosition = position;
                cardButton.transform.localScale = Vector3.one;
            }
        }

        // This only ever shows the button; hiding it is left to SquadRemovedHandler and OnEnable.
        if (SquadManager.Instance.GetSquadCount() > 1)
        {
            ShowSelectAllButton(true);
        }
    }

    private void SquadRemovedHandler()
    {
        if (SquadManager.Instance.GetSquadCount() <= 1)
        {
            ShowSelectAllButton(false);
        }
    }

    public void ShowSelectAllButton(bool show)
    {
        // A show request is turned into a hide when no squads exist.
        if (show && SquadManager.Instance.GetSquadCount() <= 0)
        {
            show = false;
        }

        if (selectAllButton)
        {
            NGUITools.SetActive(selectAllButton.gameObject, show);
        }
    }

    public void AddTutorialButtons(TutorialsManager.Tutorial tutorial)
    {
        // Adds a single powerup button for the two consumable tutorials unless the player already
        // owns that powerup; other tutorials add nothing.
        if (tutorial == TutorialsManager.Tutorial.BombardmentConsumable || tutorial == TutorialsManager.Tutorial.Sea4Consumable)
        {
            Dictionary<PowerupType, PowerupData> unlockedPowerups = UnitManager.Instance.GetUnlockedConsumables();

            GameObject prefab = null;
            if (tutorial == TutorialsManager.Tutorial.Sea4Consumable)
            {
                // The Dictionary indexer throws if GrenadeBomb is missing from the unlocked map or
                // from itemButtonResourcesMap.
                if (unlockedPowerups[PowerupType.GrenadeBomb].Count > 0)
                {
                    //player has grenade already
                    return;
                }

                prefab = itemButtonResourcesMap[PowerupType.GrenadeBomb];
            }
            else if (tutorial == TutorialsManager.Tutorial.BombardmentConsumable)
            {
                if (unlockedPowerups[PowerupType.ShipSupport].Count > 0)
                {
                    //player has bombardment already
                    return;
                }

                prefab = itemButtonResourcesMap[PowerupType.ShipSupport];
            }

            if (prefab)
            {
                GameObject go = Instantiate(prefab) as GameObject;
                if (go)
                {
                    Transform goTRS = go.transform;
                    // Added straight to the powerup grid and to cards, bypassing CreateCards, so
                    // the next InitGrid removes it again.
                    powerupGrid.AddChild(goTRS, false);
                    goTRS.localScale = Vector3.one;
                    BattleCardButton battleCardButton = go.GetComponent<BattleCardButton>();
                    if (battleCardButton)
                    {
                        battleCardButton.itemButton = go.GetComponent<PlaceableItem>();
                        if (battleCardButton.itemButton != null)
                        {
                            battleCardButton.itemButton.Init(battleCardButton);
                            cards.Add(battleCardButton);
                        }
                    }
                }
            }
        }

        // Runs for every tutorial, including those that added no button.
        DelayedPositionRepick();
    }

    public bool isInitialized
    {
        get
        {
            return _isInitialized;
        }
    }
    private bool _isInitialized = false;

    public void InitGrid()
    {
        // Reads false while the grid is rebuilt and true afterwards, even when CreateCards
        // returned early with no cards.
        _isInitialized = false;
        DestroyGrid();
        CreateCards();
        DelayedPositionRepick();
        _isInitialized = true;
    }

    private void DestroyGrid()
    {
        // Unity's Destroy takes effect at the end of the frame, so the objects may still exist
        // briefly after cards is cleared.
        for (int i = cards.Count - 1; i >= 0; i--)
        {
            BattleCardButton button = cards[i];
            if (button)
            {
                Destroy(button.gameObject);
            }
        }
        cards.Clear();
    }

    private void CreateCards()
    {
        // Ends up as the card count and counts down once per handled card; with three cards and
        // none rejected early they get 3, 2 and 1.
        int displayChance = 1;

        List<CardBase> sortedListOfCards = new List<CardBase>();
        for (int i = 0, c = CardManager.BattleDeck.Count; i < c; i++)
        {
            var elem = CardManager.BattleDeck[i];
            // Deck entries whose name has no CardData are skipped without a log.
            CardData data = CardManager.GetCardDataWithName(elem.First);
            if(data == null)
            {
                continue;
            }
            
            CardBase card = data.CreateCard();
            sortedListOfCards.Add(card);
        }

        if(sortedListOfCards.Count == 0)
        {
            Debug.LogError("Failed BC init #No_Cards");
            return;
        }

        // Card order within each grid comes from this slot sort, since buttons are parented in
        // this order.
        sortedListOfCards.Sort(CardBase.SortBySlot);
        displayChance = sortedListOfCards.Count;

        GameObject go = null;
        bool leaderButtonToInit = false;
        foreach (CardBase ct in sortedListOfCards)
        {
            // Without the button prefab every card is skipped, leaving cards empty.
            if (squadButtonResource == null)
            {
                continue;
            }
            go = Instantiate(squadButtonResource) as GameObject;
            if (go == null)
            {
                Debug.LogError("Failed BC init #1");
                continue;
            }

            BattleCardButton cardButton = go.GetComponent<BattleCardButton>();
            if (cardButton == null)
            {
                Debug.LogError("Failed BC init #2");
                Destroy(go);
                continue;
            }

            // Init may reject the card, in which case its object is destroyed and displayChance is
            // not decremented.
            cardButton.Init(ct.Name, this, displayChance);
            if (!cardButton.isInitialized)
            {
                Destroy(go);
                continue;
            }

            // A powerup card also needs its type in itemButtonResourcesMap; that prefab is
            // instantiated as a child of the card at its local origin.
            if (cardButton.GetCardType() == eCardType.POWERUP)
            {
                GameObject powerupPrefab;
                if (!itemButtonResourcesMap.TryGetValue(cardButton.GetPowerupType(), out powerupPrefab))
                {
                    Debug.LogError("Failed to find powerup." + cardButton.GetPowerupType());
                    Destroy(go);
                    continue;
                }

                if (powerupPrefab)
                {
                    GameObject powerupGo = Instantiate(powerupPrefab) as GameObject;
                    powerupGo.transform.parent = go.transform;
                    powerupGo.transform.localPosition = Vector3.zero;
                }
                else
                {
                    Debug.LogError("Failed to instantiate powerup. Prefab not found. " + cardButton.GetPowerupType());
                    Destroy(go);
                    continue;
                }
            }

            Transform trs = go.transform;
            // Each card goes under the grid that matches its type.
            if (cardButton.GetCardType() == eCardType.UNIT)
            {
                trs.parent = unitGrid.transform;
            }
            else if (cardButton.GetCardType() == eCardType.LEADER)
            {
                trs.parent = leaderGrid.transform;
            }
            else if (cardButton.GetCardType() == eCardType.POWERUP)
            {
                trs.parent = powerupGrid.transform;
            }

            trs.ResetLocal();

            if (cardButton)
            {
                switch (cardButton.GetCardType())
                {
                    case eCardType.UNIT:
                    case eCardType.LEADER:
                        // Unit and leader cards fall back to a SquadBuilderButton found in the
                        // children and drop any item button.
                        if (cardButton.squadButton == null)
                        {
                            cardButton.squadButton = go.GetComponentInChildren<SquadBuilderButton>();
                        }
                        cardButton.itemButton = null;

                        if(cardButton.squadButton != null)
                        {
                            // Both branches make the same Init call; the leader branch also
                            // records that a leader card made it into the bar.
                            if (cardButton.GetCardType() == eCardType.LEADER)
                            {
                                cardButton.squadButton.Init(builder, cardButton.GetUnits());
                                leaderButtonToInit = true;
                            }
                            else
                            {
                                cardButton.squadButton.Init(builder, cardButton.GetUnits());
                            }

                            cards.Add(cardButton);
                        }
                        else
                        {
                            Destroy(go);
                        }
                        break;

                    case eCardType.POWERUP:
                        if (cardButton.itemButton == null)
                        {
                            cardButton.itemButton = go.GetComponentInChildren<PlaceableItem>();
                        }

                        // A powerup card discards its squad button component so it acts only
                        // through its PlaceableItem.
                        if (cardButton.squadButton != null)
                        {
                            Destroy(cardButton.squadButton);
                        }

                        if (cardButton.itemButton != null)
                        {
                            cardButton.itemButton.Init(cardButton);
                            cards.Add(cardButton);
                        }
                        else
                        {
                            Debug.LogError("Failed BC init #9");
                            Destroy(go);
                        }
                        break;
                }
                // Decremented for every card that reached the switch, including ones the switch
                // destroyed.
                --displayChance;

                AddTutorialComponents(cardButton.gameObject, cardButton.GetCardName(), cardButton.GetCardType());

                // While a replay is being recorded, each card's initial player card is logged as
                // an event.
                if (ReplayManager.Instance && ReplayManager.Instance.IsRecording())
                {
                    ReplayManager.Instance.RecordEvent(new InitCardEvent(cardButton.GetPlayerCard()));
                }
            }
            else
            {
                Debug.LogError("Failed BC init #10");
                Destroy(go);
            }
        }

        leaderGrid.Reposition();
        unitGrid.Reposition();
        powerupGrid.Reposition();

        // With no leader card in the bar, a leader still set in LeaderManager is reset to NONE.
        if (LeaderManager.Instance.Leader != UnitTypes.NONE && !leaderButtonToInit)
        {
            LeaderManager.Instance.Leader = UnitTypes.NONE;
        }
    }

    private void Update()
    {
        // While dragging, Freeze is forced on every frame; when dragging stops it is released once
        // and then not touched.
        if (m_dragging)
        {
            if (RtsCamera.instance)
            {
                RtsCamera.instance.Freeze = true;
            }
            m_draggingOld = true;
        }
        else if (m_draggingOld)
        {
            if (RtsCamera.instance)
            {
                RtsCamera.instance.Freeze = false;
            }
            m_draggingOld = false;
        }
    }

    public void LateUpdate()
    {
        // Adds a per-frame freeze late in the frame on top of the Freeze flag set in Update.
        if (m_dragging)
        {
            if (RtsCamera.instance)
            {
                RtsCamera.instance.FreezeForThisFrame = true;
            }
        }
    }

    private void AddTutorialComponents(GameObject go, eCardName cardName, eCardType cardType)
    {
        // Reuses an existing TutorialElement or adds one, then replaces its descriptor so
        // tutorials can find the card by name and type.
        TutorialElement highligteable = go.GetComponent<TutorialElement>();
        if (highligteable == null)
        {
            highligteable = go.AddComponent<TutorialElement>();
        }
        if (highligteable)
        {
            TutorialElementDescriptor descriptor = new TutorialElementDescriptor();
            descriptor.element = eHLElement.CARD;
            descriptor.cardName = cardName;
            descriptor.cardType = cardType;
            highligteable.descriptor = descriptor;
        }
    }

    private void DelayedPositionRepick()
    {
        // Each grid is laid out now and also flagged with repositionNow so it lays out again on
        // its own update.
        if (leaderGrid)
        {
            leaderGrid.Reposition();
            leaderGrid.repositionNow = true;
        }

        if (powerupGrid)
        {
            powerupGrid.Reposition();
            powerupGrid.repositionNow = true;
        }

        if (unitGrid)
        {
            unitGrid.Reposition();
            unitGrid.repositionNow = true;
        }               
    }

    #region Drag & Drop

    public void ShowPanel(bool show)
    {
        if (panel)
        {
            NGUITools.SetActive(panel.gameObject, show);
        }
    }

    internal void ShowAndStartDragIndicator(PlayerCard playerCard, string cardName, string bgName, UISprite cardBG)
    {
        // A drag needs a player card, a background sprite and a selected card; otherwise nothing
        // starts.
        if (playerCard == null || cardBG == null || m_lastSelectedLeaderButton == null)
        {
            return;
        }

        //stop camera from moving
        RaidManager.Instance.BulletTime(true);
        if (RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = true;
        }

        // The indicator starts on the selected card, and its local position there becomes the
        // origin for vertical-only movement.
        dragIndicator.transform.position = m_lastSelectedLeaderButton.transform.position;
        m_DragIndicatorOriginPoint = dragIndicator.transform.localPosition;
        ToolKit.GetPositionOnScreenClamped(m_lastSelectedLeaderButton.transform.position, ref m_DragIndicatorTouchPosition);
        ShowDragIndicator();
        m_DragIndicatorPlayerCard = playerCard;
        if (cardBG)
        {
            // The card background is turned green; its old color is kept for StopDragIndicator.
            m_DragIndicatorOldCard = cardBG;
            m_DragIndicatorOldCardColor = cardBG.color;
            cardBG.color = Color.green;
        }

        if (dragIndicatorCardSprite != null)
        {
            dragIndicatorCardSprite.spriteName = cardName;
        }

        if(dragIndicatorCardBackgroundSprite != null)
        {
            dragIndicatorCardBackgroundSprite.spriteName = bgName;
        }

        // Must run after m_DragIndicatorOldCard is assigned above, because the min height is
        // derived from that sprite.
        SetDraggingMinHeight();

        //show reference range
        currentRange = 5f;
        Color referenceColor = Color.green;
        if (m_lastSelectedLeaderButton != null && m_lastSelectedLeaderButton.itemButton != null)
        {
            currentRange = UnitManager.Instance.GetUnitConsumableRange(m_lastSelectedLeaderButton.itemButton.powerupType);
            referenceColor = m_lastSelectedLeaderButton.itemButton.ReferenceColor;
        }
        // The coroutine loops only while m_dragging is true, so if that flag is still false the
        // disc is shown and hidden at once.
        StartCoroutine(UpdateReferencePlane(referenceColor, currentRange));
    }

    /// <summary>
    /// Undoes ShowAndStartDragIndicator: camera, indicator, card graphics, card color, player card
    /// and bullet time.
    /// </summary>
    internal void StopDragIndicator()
    {
        if (RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = false;
        }

        RemoveDragIndicator();
        RestoreCardSelectionState();

        // The old color is restored only when a drag had actually started and stored a player
        // card.
        if (m_DragIndicatorPlayerCard != null)
        {
            if (m_DragIndicatorOldCard)
            {
                m_DragIndicatorOldCard.color = m_DragIndicatorOldCardColor;
            }
        }
        m_DragIndicatorPlayerCard = null;

        RaidManager.Instance.BulletTime(false);
    }

    private void RestoreCardSelectionState()
    {
        if (m_lastSelectedLeaderButton == null)
        {
            return;
        }
        m_lastSelectedLeaderButton.SetGraphicsActive(true);
    }

    private void SetDraggingMinHeight()
    {
        if (m_lastSelectedLeaderButton == null)
        {
            return;
        }

        // Computed only once: grid local y plus the card height from drawingDimensions; with grid
        // y -300 and dimension y -80 it is -220.
        if (m_DraggingMinHeight == 0f && m_DragIndicatorOldCard)
        {
            Vector3 gridScreenPosition = Vector3.zero;
            ToolKit.GetPositionOnScreenClamped(leaderGrid.transform.position, ref gridScreenPosition);
            Vector3 gridPosition = leaderGrid.transform.localPosition;
            Vector4 cardDimensions = m_DragIndicatorOldCard.drawingDimensions;
            m_DraggingMinHeight = gridPosition.y + Mathf.Abs(cardDimensions.y);
        }

        // Each new drag starts locked to vertical movement and hides the card's own graphics so
        // only the indicator shows.
        m_DragIndicatorFree = false;
        m_lastSelectedLeaderButton.SetGraphicsActive(false);
    }

    internal void ShowDragIndicator()
    {
        UpdateDragIndicator();
        if (dragIndicator != null)
        {
            NGUITools.SetActive(dragIndicator, true);
        }
    }

    internal void UpdateDragIndicator()
    {
        if (dragIndicator != null && dragIndicator.transform != null && TouchManager.Instance != null)
        {
            ToolKit.GetPositionOnScreenClamped(TouchManager.Instance.HitPointOnHeld, ref m_DragIndicatorTouchPosition);
            // The clamped touch y is shifted by 768 before being compared with the min height.
            float height = 768f + m_DragIndicatorTouchPosition.y;
            // Scale shrinks as the touch rises: with Screen.height 768, y -384 gives 1.1, y 0
            // gives 0.85 and y 384 gives 0.6. Screen.height / 2 is integer division.
            float scale = 1.1f - Mathf.Clamp01((Screen.height / 2 + m_DragIndicatorTouchPosition.y) / Screen.height) * 0.5f;
            dragIndicator.transform.localScale = new Vector3(scale, scale, 1f);
            // Rotation reads the free flag before it is updated below, so the -20 degree tilt
            // appears from the next call.
            dragIndicator.transform.localRotation = Quaternion.AngleAxis(m_DragIndicatorFree ? -20f : 0f, Vector3.forward);
            m_DragIndicatorOffset = m_DragIndicatorTouchPosition - m_DragIndicatorOriginPoint;

            if (m_DragIndicatorOldCard != null)
            {
                // Once free, the flag stays set until SetDraggingMinHeight resets it on the next
                // drag.
                if (!m_DragIndicatorFree && height > m_DraggingMinHeight)
                {
                    m_DragIndicatorFree = true;
                }
            }

            if (m_DragIndicatorFree)
            {
                dragIndicator.transform.localPosition = m_DragIndicatorTouchPosition;
            }
            else
            {
                // While locked, x stays at the origin and only the vertical offset from the origin
                // is applied.
                dragIndicator.transform.localPosition = m_DragIndicatorOriginPoint + new Vector3(0f, m_DragIndicatorOffset.y, 0f);
            }
        }
    }

    internal void RemoveDragIndicator()
    {
        NGUITools.SetActive(dragIndicator, false);
    }

    #endregion

    #region Reference Range
    /// <summary>
    /// Shows a disc of the given radius under the held touch point and highlights the closest
    /// building in range, until m_dragging turns false.
    /// </summary>
    protected IEnumerator UpdateReferencePlane(
        Color color,
        float range
    )
    {
        // Built once: the plane prefab is loaded and instantiated, its Animation disabled, and a
        // copy of the range material assigned so tinting does not change the loaded asset.
        if (referencePlane == null)
        {
            GameObject referencePlaneResource = Resources.Load("Misc/Plane_Rigged") as GameObject;
            if (referencePlaneResource)
            {
                referencePlane = Instantiate(referencePlaneResource) as GameObject;
            }

            if (referencePlane == null)
            {
                // If the prefab cannot be loaded, nothing is shown for this drag.
                yield break;
            }

            SkinnedMeshRenderer referencePlaneRenderer = referencePlane.GetComponentInChildren<SkinnedMeshRenderer>();
            referencePlane.name = "Effect Range";
            if (referencePlane.GetComponent<Animation>())
            {
                referencePlane.GetComponent<Animation>().enabled = false;
            }
            Material mat = Resources.Load("Materials/Tower_Range", typeof(Material)) as Material;
            if (mat)
            {
                m_referenceBase = (Material)Instantiate(mat);
            }

            if (m_referenceBase != null)
            {
                referencePlaneRenderer.sharedMaterial = m_referenceBase;
            }
            // Rotated 90 degrees about x so the plane lies flat on the ground.
            referencePlane.transform.eulerAngles = Vector3.right * 90f;
        }

        referencePlane.SetActive(true);
        // Scale is twice the radius, so range 5 gives scale 10.
        referencePlane.transform.localScale = Vector3.one * range * 2f;

        if (m_referenceBase != null)
        {
            m_referenceBase.SetColor("_TintColor", color);
        }

        Building currentHighlighted = null;
        while (m_dragging)
        {
            Vector3 referencePoint = TouchManager.Instance.HitPointOnHeld;
            ToolKit.DropToGround(ref referencePoint, 100f, 0.025f);
            referencePlane.transform.position = referencePoint;

            // The search reads the currentRange field, not the range parameter; both match when
            // started from ShowAndStartDragIndicator.
            Building closestBuilding = SquadManager.Instance.GetClosestBuildingFromPosition(referencePoint, currentRange, false, false, false);
            // Highlights change only when the closest building changes: the old one goes OFF and
            // the new one RED.
            if (closestBuilding != currentHighlighted)
            {
                if (currentHighlighted != null)
                {
                    currentHighlighted.Highlight(Building.HighlightStatus.OFF);
                }

                currentHighlighted = closestBuilding;
                if (currentHighlighted)
                {
                    currentHighlighted.Highlight(Building.HighlightStatus.RED);
                }
            }
            yield return null;
        }

        // After the drag the last highlight is cleared and the disc hidden, ready for reuse.
        if (currentHighlighted)
        {
            currentHighlighted.Highlight(Building.HighlightStatus.OFF);
        }
        referencePlane.SetActive(false);
    }

    #endregion
}
