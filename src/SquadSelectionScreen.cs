/*
 * Drives a squad-selection screen: it fills a paged, scrollable grid with the player's owned cards
 * of one type, mirrors the saved battle deck into selection slots, lets cards move between grid
 * and slots, and decides whether the instant heal or the apply button is shown. Start hooks card
 * updates and grid repositioning, then Clean closes any page and rebuilds slot cards from the
 * stored deck; InitPage later builds the grid for a chosen card type. Grid layout, page count and
 * current page are shared through m_pageCards, m_pagesCount and m_currentPage, and card order
 * comes from SortCards. LateUpdate applies deferred page-count refreshes and re-runs
 * CheckBattleDeck every frame, while ApplyBattleDeck saves the slots and loads the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class SquadSelectionScreen : MonoBehaviour
{
	#region Singleton handling
	/// <summary>
	/// Set by the first Awake; later copies destroy their own GameObject. OnInfoShowen and
	/// IsDragging write their flags through this reference rather than through the component they
	/// are called on.
	/// </summary>
	public static SquadSelectionScreen instance;

	#endregion

	/// <summary>
	/// Copied into each card's press-and-hold delay; in InitPage a value above zero also switches
	/// grid cards to the press-and-hold drag restriction, while zero lets them drag at once.
	/// </summary>
	public float cardPickupDelay = 0.2f;

	#region Label

	[Header( "Label" )]
	public UILabel nameLabel;

	#endregion

	#region Pages

	[Header( "Page" )]
	public UIGrid pageGrid;
	public UIScrollView pageScroll;
	/// <summary>
	/// Together with dragging, this flag makes ActivateParticles return without showing upgrade
	/// particles.
	/// </summary>
	public bool infoPanelVisible = false;
	public bool dragging = false;

	public PageBullets pageBullets;
	public UnityEngine.GameObject pagePrefab;
	public UnityEngine.GameObject cardPrefab;

	/// <summary>
	/// When true, InitPage disables every UIDragScrollView below this object after building the
	/// grid.
	/// </summary>
	public bool PageDragDisabled = true;

	public DragTarget dragTarget;
	
	public GameObject nextButton;
	public GameObject previousButton;
	
	public int columns = 4 ;
	public int rows = 2;
	
	/// <summary>
	/// Zero-based page index; SelectPage clamps it to the page range, and OnPageChanged recomputes
	/// it from the centred grid child.
	/// </summary>
	private int m_currentPage;
	private int m_pagesCount;
	/// <summary>
	/// Set when the grid repositions and consumed in LateUpdate, so the page count is recomputed
	/// once, after the layout pass, instead of inside the grid's callback.
	/// </summary>
	private bool m_needToRefreshCounter;
	/// <summary>
	/// NONE means no page is open. InitPage ignores a request for the type already open, so
	/// ClosePage resets this to allow the same type to be opened again.
	/// </summary>
	private eCardType m_selectedPageType;
	/// <summary>
	/// Distinct names of owned cards of the open type, in the order of CardManager.PlayersCards; a
	/// card's position here becomes its grid object name and the basis of GetCardIndex.
	/// </summary>
	private List<eCardName> m_pageCards = new List<eCardName>();

	public int maxPerPage { get { return columns * rows; } }

	#endregion

	#region Instant Heal

	[Header( "Instant heal" )]
	public GameObject instantHeal;
	public UILabel instantHealPriceLabel;

	#endregion

	#region Apply

	[Header( "Apply" )]
	public GameObject applyButton;

	#endregion

	[Header( "Window" )]
	public UnityEngine.GameObject selectionWindow;
	public UISprite frame;
	public UISprite background;

	/// <summary>
	/// The first instance to wake claims the static reference; any later one is destroyed before
	/// registering itself.
	/// </summary>
	private void Awake()
    {
        if (instance != null)
        {
            UnityEngine.Object.Destroy( gameObject );
            return;
        }
        instance = this;
    }

	private void OnDestroy()
	{
		// Only the registered instance unsubscribes, matching the subscription made in Start.
		if (instance == this)
		{
			instance = null;
			CardManager.onCardUpdated -= HandleOnCardUpdated;
		}
	}

	/// <summary>
	/// Inactive grid children sort before active ones; active ones are compared through their card
	/// names by row, then by visible index.
	/// </summary>
	public int SortCards(Transform a, Transform b)
	{
		if (!NGUITools.GetActive(a.gameObject)) return -1;
		if (!NGUITools.GetActive(b.gameObject)) return 1;
		var c1 = a.GetComponent<ProductItem>();
		var c2 = b.GetComponent<ProductItem>();
		return SortCards(c1.cardName, c2.cardName);
	}

	/// <summary>
	/// Ordering by row first puts row 0 of every page ahead of any row 1. With 4 columns and 2
	/// rows, visible indices 9 and 3 are both in row 0, so 3 comes first, while 5 (row 1) sorts
	/// after 9. This matches the wide single-grid layout that InitPage sets through maxPerLine.
	/// </summary>
	public int SortCards(eCardName a, eCardName b)
	{
		var index = GetCardIndex(a);
		var index2 = GetCardIndex(b);
		var rowIndex = GetRowIndex(index);
        var rowIndex2 = GetRowIndex(index2);
        if (rowIndex != rowIndex2)
			return rowIndex.CompareTo(rowIndex2);
		return index.CompareTo(index2);
	}

	// Use this for initialization
	void Start()
	{
		// Cards updated elsewhere are re-initialised in place in the grid or slots.
		CardManager.onCardUpdated += HandleOnCardUpdated;

		if (pageGrid)
		{
			pageGrid.onCustomSort = SortCards;
			pageGrid.sorting = UIGrid.Sorting.Custom;

			// Every grid reposition schedules a page-count refresh for LateUpdate and restarts the
			// upgrade particles.
			pageGrid.onReposition += RefreshPageCountDelayed;
			pageGrid.onReposition += ActivateParticles;
		}

		// Clean runs before the first slot is selected, because ClosePage clears the slot
		// selection.
		Clean();
		ShowInstaHeal( false );

		if (pageScroll) {
			pageScroll.centerOnChild.onFinished += ActivateParticles;
		}
		if (SelectionSlots.instance) {
			SelectionSlots.instance.SelectSlot( SelectionSlots.instance.GetFirstSlot() );
		}
	}

	/// <summary>
	/// Re-initialises only the first ProductItem showing this card with the player's current card
	/// data; NONE is ignored.
	/// </summary>
	void HandleOnCardUpdated(eCardName name)
	{
		if (name == eCardName.NONE) return;
		for (int i = 0, imax = ProductItem.allInstances.Count; i < imax; ++i)
		{
			var cell = ProductItem.allInstances[i];
			if (cell.cardName != name) continue;
			cell.Init( name, CardManager.GetPlayerCardWithName( name ) );
			break;
		}
	}

	public void SelectPage( int page, bool force = false ) 
	{
		// Out-of-range requests are clamped: past the end goes to the last page, or to page 0 when
		// there are no pages.
		if (page >= m_pagesCount) 
		{
			page = Mathf.Max( 0, m_pagesCount - 1 );
		} 
		else if (page < 0) 
		{
			page = 0;
		}

		if (pageScroll && pageScroll.centerOnChild) 
		{
			List< Transform > children = pageGrid.GetChildList();
			if (children.Count > 0)
			{
				// Each page contributes maxPerPage / rows children to the first grid row, so the
				// page's first card is child page * that width. For example, with 8 per page and 2
				// rows, page 2 centres child 8.
				int childIndex = Mathf.CeilToInt( page * ( pageScroll.centerOnChild.maxPerPage / (float) rows ) );
				Transform childNode = children[ childIndex ];
				pageScroll.centerOnChild.CenterOn( childNode );
			}
		}

		m_currentPage = page;
		RefreshVisibilityButtons();
	}

	public void SelectNextPage()
	{
		if (m_pagesCount < 1) return;
		// Going past the last page wraps to page 0; particles are hidden before the scroll starts.
		int nextPageIndex = m_currentPage + 1;
		if (nextPageIndex >= m_pagesCount)
			nextPageIndex = 0; //note wrap around
		DeactivateParticles();
		SelectPage( nextPageIndex );
	}

	public void SelectPreviousPage()
	{
		if (m_pagesCount < 1) return;
		int nextPageIndex = m_currentPage - 1;
		if (nextPageIndex < 0)
			nextPageIndex = m_pagesCount - 1; //note wrap around
		DeactivateParticles();
		SelectPage( nextPageIndex );
	}


	/// <summary>
	/// Called when the centring script settles on a child. The child's position in the first row is
	/// divided by the per-page row width to get the page, e.g. child 8 with 4 per row gives page 2.
	/// </summary>
	private void OnPageChanged( GameObject page ) {
		if (pageScroll == null) 
			return;
		if (pageGrid == null) 
			return;
		
		if (pageScroll.centerOnChild) 
		{
			List<Transform> children = pageGrid.GetChildList();
			for (int childIndex = 0; childIndex < children.Count; ++childIndex) {
				Transform childNode = children[ childIndex ];
				GameObject item = childNode.gameObject;
				if (pageScroll.centerOnChild.centeredObject != item) continue;
				
				m_currentPage = Mathf.CeilToInt( childIndex / ( maxPerPage / ((float) rows) ) ); 
				break;
			}
		}
		// A zero page count means it has not been computed yet, so it is refreshed before the
		// bullets are updated.
		if (m_pagesCount == 0) RefreshPageCount();
		if (pageBullets) pageBullets.SetPage( m_currentPage );
		RefreshVisibilityButtons();

	}

	private void RefreshVisibilityButtons() 
	{
		// Previous is hidden on the first page and Next on the last; with one page or none, both
		// are hidden.
		NGUITools.SetActive(previousButton, m_currentPage > 0);
		NGUITools.SetActive(nextButton, m_currentPage < (m_pagesCount - 1));
	}

	private void Clean() 
	{
		// Clear dynamic content
		ClosePage();
		KillIncorrectCards();
	}

	/// <summary>
	/// While the page scroll is dragged, every card's own drag is turned off so a swipe does not
	/// pick up a card; OnStopMove turns it back on.
	/// </summary>
	private void OnStartDrag() {
		if (pageScroll == null) return;
		for (int i = 0, imax = ProductItem.allInstances.Count; i < imax; ++i) {
            var inst = ProductItem.allInstances[i];
			inst.EnableDrag( false );
		}
	}
	/// <summary>
	/// Centring on a page also ends the page drag, so card dragging is re-enabled there too.
	/// </summary>
	private void OnEndDrag( GameObject page ) {
		OnStopMove();
	}

	private void OnStopMove() {
		if (pageScroll == null) return;
		for (int i = 0, imax = ProductItem.allInstances.Count; i < imax; ++i) {
            var inst = ProductItem.allInstances[i];
			inst.EnableDrag( true );
		}
	}

	/// <summary>
	/// Resets the open type, hides the window, clears the slot selection and removes the scroll
	/// callbacks.
	/// </summary>
	public void ClosePage() 
	{
		SetPage( eCardType.NONE );

		NGUITools.SetActive( selectionWindow, false );

		if (SelectionSlots.instance)
			SelectionSlots.instance.SelectSlot( null );

		if (pageScroll) {
			// Assigning null removes every handler on these delegates, not only the ones InitPage
			// adds, so InitPage subscribes its handlers again each time it opens a page.
			pageScroll.onDragStarted = null;
			pageScroll.onStoppedMoving = null;
			if (pageScroll.centerOnChild) {
				pageScroll.centerOnChild.onCenter = null;
				pageScroll.centerOnChild.onFinished = null;
			}
   	 	}
	}

	public eCardType selectedPageType { get { return m_selectedPageType; } }

	private void SetPage( eCardType page ) 
	{
		m_selectedPageType = page;
	}

	/// <summary>
	/// Builds the grid for one card type: it collects the cards, replaces the grid children, sets
	/// the line width so rows span pages, lays out instantly, and recounts pages.
	/// </summary>
	public void InitPage( eCardType page ) 
	{
		if (page == eCardType.NONE) return;

		if (pageGrid == null) 
			return;
		if (pageScroll == null) 
			return;
		
		if (m_selectedPageType == page) 
			return;

		SetPage( page ); 
        pageScroll.ResetPosition();

		NGUITools.SetActive( selectionWindow, true );
		if (nameLabel)
			nameLabel.text = Language.Get( "SELECT_" + page.ToString(), sheet:"Text" );
		
		// Removing before adding keeps a single subscription when a page is opened more than once.
		pageScroll.onDragStarted -= OnStartDrag;
		pageScroll.onDragStarted += OnStartDrag;
		pageScroll.onDragFinished -= OnStopMove;
		pageScroll.onDragFinished += OnStopMove;
		if (pageScroll.centerOnChild) {
			pageScroll.centerOnChild.onCenter -= OnPageChanged;
			pageScroll.centerOnChild.onCenter += OnPageChanged;
			pageScroll.centerOnChild.onCenter -= OnEndDrag;
			pageScroll.centerOnChild.onCenter += OnEndDrag;
		}


		// Each owned card of this type is listed once; cards without card data are skipped.
		m_pageCards.Clear();
		for (int k = 0, kmax = CardManager.PlayersCards.Count; k < kmax; ++k)
		{
			var playerCard = CardManager.PlayersCards[k];
			// Skip duplicates
			if (m_pageCards.Contains( playerCard.Name ))
				continue;

			var cardData = CardManager.GetCardDataWithName( playerCard.Name );
			if (cardData == null)
				continue;

			if (cardData.GetCardType() != page)
				continue;

			m_pageCards.Add( playerCard.Name );
		}

		var parentTr = pageGrid.transform;

        // Width of one page row; it stays 0 when there is a single row, and the single-row branch
        // below does not use it.
        int deltaColumns = 0;
        if (rows > 1)
        {
            deltaColumns = maxPerPage / rows;
        }


		GameObject item;
        Transform itemTransform;
        ProductItem p;

		if (pageScroll.centerOnChild) {
			pageScroll.centerOnChild.maxPerPage = maxPerPage;
			pageScroll.centerOnChild.rowCount = rows;
		}

		// Cleared so that RefreshPageCount sees a change and re-initialises the bullets for the
		// new card list.
		m_pagesCount = 0;

		var childCount = parentTr.childCount;
		Transform childTr;
		// Children are detached before Destroy, which only takes effect at the end of the frame,
		// so the new child count and GetChildList do not include the old cards.
		for (int i = childCount - 1; i >= 0; i--) {
			childTr = parentTr.GetChild(i);
			childTr.parent = null;
			Destroy(childTr.gameObject);
		}

		eCardName cardName;
		for (int indexInPageCards = 0; indexInPageCards < m_pageCards.Count; ++indexInPageCards)
		{
			var indexCard = indexInPageCards;
			cardName = m_pageCards[ indexCard ];
			// A card already sitting in a slot keeps its existing object and only gets its index
			// name; no grid copy is made for it.
			var productItem = SelectionSlots.instance.GetCardFromSlots( cardName );
			if (productItem)
			{
				// Four-digit names such as 0003 follow the order of m_pageCards.
				productItem.name = indexCard.ToString( "0000" );
			}
			else
			{
				item = Instantiate( cardPrefab ) as GameObject;
				itemTransform = item.transform;
				itemTransform.parent = parentTr;
				itemTransform.ResetLocal();
                // This scale is also stored as originalScale, the same value KillIncorrectCards
                // gives to cards created in slots.
                itemTransform.localScale = new Vector3( 0.85f, 0.85f, 0.85f );

				item.name = indexCard.ToString( "0000" );

				p = item.GetComponent< ProductItem >();
				if (p)
				{
					p.originalParent = parentTr;
					p.originalScale = itemTransform.localScale;
					var cd = CardManager.GetPlayerCardWithName( cardName );
					p.Init( cardName, cd );

					p.interactable = true;

					p.pressAndHoldDelay = cardPickupDelay;
					p.restriction = cardPickupDelay > 0f ? UIDragDropItem.Restriction.PressAndHold : UIDragDropItem.Restriction.None;

					// Lets the screen react when the card is moved into or out of the grid.
					p.onParentChanged = ProductItem_OnParentChanged;
				}
			}
		} // End for child

		if (dragTarget)
			dragTarget.reparentTarget = parentTr;

        // One grid line holds row 0 of every page side by side. With 4 columns, 2 rows and 11
        // cards: 1 full page, 3 cards left over, so maxPerLine = 4 + min(3, 4) = 7, and the second
        // line gets the remaining 4.
        if (pageGrid && rows > 1)
        {
            //Max items per line sets the column count
            int pagesCount = Mathf.FloorToInt((float)pageGrid.transform.childCount / ((float)maxPerPage));
            int numberOfItemOnLastPage = pageGrid.transform.childCount % maxPerPage;
            int maxPerLine = pagesCount * deltaColumns;
            maxPerLine += Mathf.Min(numberOfItemOnLastPage, deltaColumns);
            pageGrid.maxPerLine = maxPerLine;
        }
        else
        {
            // With a single row, maxPerLine 0 lets the grid place all cards on one line.
            pageGrid.maxPerLine = 0;
        }

        // Layout is applied immediately and the page count refreshed directly, then the previous
        // page is re-selected, clamped to the new count.
        pageGrid.RepositionInstant();
		pageScroll.ResetPosition();
		RefreshPageCount();
		RefreshVisibilityButtons();
        SelectPage( m_currentPage , true);

        if (PageDragDisabled)
        {
            UIDragScrollView[] dragScrollViews;
            dragScrollViews = this.GetComponentsInChildren<UIDragScrollView>();

            foreach (var dragScrollView in dragScrollViews)
                {
                    if (dragScrollView == null) continue;
                    dragScrollView.enabled = false;
                }
        }
	}

	/// <summary>
	/// Called when a card changes parent; cards show their info only while they are in the grid.
	/// </summary>
	private void ProductItem_OnParentChanged( Transform oldParent, Transform newParent, ProductItem product ) {
		// Check instance may be already destroyed
		if (this == null) return;
		if (pageGrid == null) return;
		if (product != null)
		{
			if (newParent == pageGrid.transform) product.ShowCardInfo( true );
			else product.ShowCardInfo( false );
		}

		// Only a move into or out of the grid changes its layout, so only those moves trigger
		// RefreshPages.
		if (oldParent == pageGrid.transform || newParent == pageGrid.transform)
			RefreshPages();
	}

	/// <summary>
	/// Recomputes the line width as InitPage does, then uses the animated Reposition, whose
	/// onReposition callback also schedules a deferred page-count refresh.
	/// </summary>
	public void RefreshPages() {
        if (!pageGrid) return;
		//Refresh pages
		if (pageGrid && rows > 1)
		{
            int deltaColumns = maxPerPage / rows;
            //Max items per line sets the column count
            int pagesCount = Mathf.FloorToInt( (float) pageGrid.transform.childCount / ((float) maxPerPage));
            int numberOfItemOnLastPage = pageGrid.transform.childCount % maxPerPage;
            int maxPerLine = pagesCount * deltaColumns;
            maxPerLine += Mathf.Min(numberOfItemOnLastPage, deltaColumns);
			pageGrid.maxPerLine = maxPerLine;
		} 
		else 
		{
			pageGrid.maxPerLine = 0;
		}
		//Fix page count
		pageGrid.Reposition();
		RefreshPageCount();
		RefreshVisibilityButtons();
	}

	/// <summary>
	/// Returns the card's position among the cards actually visible in the grid, skipping those in
	/// slots and the one being dragged. With m_pageCards A, B, C, D and B in a slot, C gets 1.
	/// Returns -1 when there is no grid or the card is not visible.
	/// </summary>
	public int GetCardIndex( eCardName cardName )
	{
		if (pageGrid == null) return -1;
		int visibleIndex = 0;
		for (int i = 0; i < m_pageCards.Count; ++i)
		{
			var pageCard = m_pageCards[i];
			if (SelectionSlots.instance.HasCard( pageCard ))
				continue;
			if (ProductItem.currentDragged && ProductItem.currentDragged.cardName == pageCard)
				continue;
			if (m_pageCards[i] == cardName)
				return visibleIndex;
			visibleIndex++;
		}
		return -1;
	}

	public int GetPageIndex( int cardIndex )
	{
		int pageIndex = cardIndex / maxPerPage;
		return pageIndex;
	}

	/// <summary>
	/// With 8 per page, index 13 is on page 1 at position 5, and 5 / floor(8 * 0.5) = 1 gives row
	/// 1. A zero page size returns 999, which sorts such cards after all others.
	/// </summary>
	public int GetRowIndex( int cardIndex )
	{
		if (maxPerPage == 0) return 999;
		int pageIndex = Mathf.FloorToInt( (float) cardIndex / (float) maxPerPage );
		int indexInPage = cardIndex - pageIndex * maxPerPage;
		int rowIndex = Mathf.FloorToInt( indexInPage / Mathf.Floor( maxPerPage * 0.5f ) );
		return rowIndex;
	}

	/// <summary>
	/// Rebuilds the slot cards from the stored battle deck, dropping entries whose slot is missing
	/// or locked or whose card the player no longer owns.
	/// </summary>
	private void KillIncorrectCards()
	{
		var slotsInstance = SelectionSlots.instance;
		if (slotsInstance == null) return;

        GameObject item;
        Transform itemTransform;
        ProductItem p;
		Transform parentTr = !pageGrid ? null : pageGrid.transform;

		bool healNeeded = false;
        // Walking backwards keeps RemoveAt from shifting entries not yet visited.
        for (int i = CardManager.BattleDeck.Count - 1; i >= 0; i--)
		{
			var playerSelected = CardManager.BattleDeck[i];
			var cardName = playerSelected.First;
			var slotId = playerSelected.Second;
			var cell = slotsInstance.GetSlotAt( slotId );
			if (!cell)
			{
				CardManager.BattleDeck.RemoveAt( i );
				continue;
			}
			if (cell.Locked)
			{
				Debug.LogError( "Slot at index " + slotId + " is locked" );
				CardManager.BattleDeck.RemoveAt( i );
				continue;
			}
			var playerCard = CardManager.GetPlayerCardWithName(cardName);
			if (playerCard == null)
			{
				CardManager.BattleDeck.RemoveAt( i );
				continue;
			}
			var isCardDamaged = playerCard.IsDamaged();
			if (isCardDamaged == true)
			{
				healNeeded = true;
			}

			item = Instantiate( cardPrefab ) as GameObject;
			itemTransform = item.transform;
			// The card goes under the slot's reparent target when it has one, otherwise under the
			// slot itself.
			itemTransform.parent = cell.reparentTarget ? cell.reparentTarget : cell.transform;
			itemTransform.ResetLocal();

			// The fixed name 9999 is used for cards created in slots, unlike the index names given
			// to grid cards.
			item.name = "9999";
			cell.SetCard( cardName );
			p = item.GetComponent<ProductItem>();
			if (p)
			{
				p.Init(cardName, playerCard);
				p.interactable = true;
				p.pressAndHoldDelay = cardPickupDelay;
				p.cardSlot = cell;
				p.originalParent = parentTr;
				p.originalScale = new UnityEngine.Vector3(0.85f, 0.85f, 0.85f);
				p.onParentChanged = ProductItem_OnParentChanged;
				p.UpdateShowHideAlertAnimation();
				p.ShowCardInfo(false);
			}
		}

		// Any damaged deck card reveals the instant-heal control; CheckBattleDeck then updates it
		// every frame.
		if (healNeeded)
		{
			ShowInstaHeal( true );
		}
	}

	/// <summary>
	/// Checks the current slot contents, not CardManager.BattleDeck.
	/// </summary>
	public bool CardInBattleDeck(eCardName name)
	{
		for (int i = 0, imax = SelectionSlots.instance.slots.Length; i < imax; ++i)
		{
			var cell = SelectionSlots.instance.slots[i];
			if (cell.cardName == name)
				return true;
		}

		return false;
	}

	public void ApplyBattleDeck()
	{
		StoreBattleDeck();
		PlayBattle();
    }

	internal void StoreBattleDeck()
	{
		if ( SelectionSlots.instance == null )
			return;
		// The stored deck is emptied first so only the current slot contents, each with its slot
		// index, remain before saving.
		CardManager.EmptyBattleDeck();
		for (int i = 0, imax = SelectionSlots.instance.slots.Length; i < imax; ++i)
		{
			var cell = SelectionSlots.instance.slots[i];
			if (cell.cardName == eCardName.NONE)
				continue;
			CardManager.SetSlot( cell.cardName, i );
		}

		CardManager.SavePlayerDeck();
	}

	/// <summary>
	/// Hides the current panel and the HUD, records the loading state and previous level, and loads
	/// the map level.
	/// </summary>
	internal void PlayBattle()
	{
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		GUIManager.Instance.HideHUD();
		PirateEventCreator.FirstTimeExperience( 32 );
		PirateEventCreator.LevelLoadingPoint = PirateEventCreator.LoadingPoint.PRE;
		var previousLevelName = "MAP";
		PirateEventCreator.PreviousLevelName = previousLevelName;
		GameManager.Instance.LoadLevel( "Map", LevelType.MAP);
		PirateEventCreator.StartTimetrack( "map" );
	}

	public void HealAllCards() {
		StartCoroutine( HealAllCardsCoroutine() );
	}

	/// <summary>
	/// Prices an instant heal of every damaged slot card not already training, in skulls, and pays
	/// only if the player has enough.
	/// </summary>
	IEnumerator HealAllCardsCoroutine() {
		var mainBarracks = BuildingManager.mainBarracks;
		List< eCardName > addedCards = new List< eCardName >();

		// Calculate total time
		var totalTime = mainBarracks.Data.GetTotalQueueTimeLeft( false );
		int skullForSeconds = 0;
		for (int i = 0, imax = SelectionSlots.instance.slots.Length; i < imax; ++i)
		{
			var cell = SelectionSlots.instance.slots[i];
			var cardName = cell.cardName;	
			var pc = CardManager.GetPlayerCardWithName( cardName ) ;
            if (pc == null)
            {
                continue;
            }
			var isCardDamaged = pc.IsDamaged();
			if (isCardDamaged == false) continue;
			if ( mainBarracks.Data.IsTraining( cardName ) ) continue;

			var heal_price = CardManager.GetHealingCost( cardName );
			if ( heal_price != null )
			{		
				// Skull costs are added directly; gold and rum costs are converted to skulls.
				skullForSeconds += heal_price.Get( InGameCurrency.SKULLS );

				var cost_gold = heal_price.Get( InGameCurrency.GOLD );
				skullForSeconds += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.GOLD,
					cost_gold
				);
				
				var cost_rum = heal_price.Get( InGameCurrency.RUM );
				skullForSeconds += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType .RUM, 
					cost_rum
				);
			}
			
			var healTime = new TimeSpan( 0, 0, Mathf.CeilToInt(CardManager.GetHealingTime(cardName))) ;
			totalTime = totalTime.Add(healTime);

			addedCards.Add( cardName );
		}

		// TotalMinutes * 60 is the total queued time in seconds. For example, 30 s already queued
		// plus cards needing 12.2 s and 20 s gives 30 + 13 + 20 = 63 seconds to convert.
		skullForSeconds += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, totalTime.TotalMinutes * 60);


		PriceData totalPrice = new PriceData();
		totalPrice.Set( InGameCurrency.SKULLS, skullForSeconds );

		if (totalPrice.HasEnough() == false)
		{
			// The coroutine yields once per frame while the dialog is open, then checks the
			// balance again, since it may have changed while the dialog was shown.
			var dialogue = GUIManager.Instance.ShowNotEnoughSkullsDialog(skullForSeconds);
			while (true)
			{
				if (GUIManager.Instance.NotEnoughDialogOpen)
					yield return null;
				else break;
			}
			if (dialogue)
			    Destroy(dialogue.gameObject);
		}
		if (totalPrice.HasEnough() == false ) {
			if (GameErrors.Instance) {
				GameErrors.Instance.SetError( eGameError.ERROR_OUT_OF_SKULLS );
			}
		} else {

			// Damaged cards are queued first so that the instant heal covers them. The skull total
			// covers their healing prices and the time, so neither the queue nor the instant heal
			// charges again; skulls are spent only when the heal reports success.
			for (int i = 0; i < addedCards.Count; i++)
			{
				mainBarracks.Data.QueueUnit( addedCards[ i ], false );
			}
			if (UnitManager.Instance.InstantHealCardsFrom(BuildingManager.mainBarracks, "Squad selection panel", false) == true)
			{
				totalPrice.Use( );
			}

		}

	}

	// Instant Heal
	public void ShowInstaHeal(bool show = true) {
		// The control is toggled only when its state differs, so calling this every frame does not
		// reactivate it.
		if (NGUITools.GetActive(instantHeal) != show) {
			NGUITools.SetActive(instantHeal, show);
		}
	}

	/// <summary>
	/// Particles stay off while the info panel is open or a card is being dragged.
	/// </summary>
	public void ActivateParticles() {
		if (infoPanelVisible) return;
		if (dragging) return;

		StopCoroutine(ShowUpgradeParticles());
		StartCoroutine(ShowUpgradeParticles());
	}

	/// <summary>
	/// Only grid cards whose visible index falls on the current page get particles; with 8 per
	/// page, page 1 covers indices 8 to 15. The slots then show their own upgrade particles.
	/// </summary>
	public IEnumerator ShowUpgradeParticles() {
		if (pageGrid == null)
			yield break;
		var children = pageGrid.GetChildList();
		var minCardIndex = m_currentPage * maxPerPage;
		var maxCardIndex = minCardIndex + maxPerPage;
		var cardIndex = -1;
		foreach (var child in children) {
			var item = child.GetComponent< ProductItem >();
			if (item) 
				cardIndex = GetCardIndex( item.cardName );
			
			if (cardIndex >= minCardIndex && cardIndex < maxCardIndex) {
				item.ActivateUpgradeParticles( ProductItem.CardUpgradeParticles.Small );
			}
		}
		
		SelectionSlots.instance.ActivateCardUpgradeParticles();
		yield break;
	}

	public void DeactivateParticles() {
		StopCoroutine(HideUpgradeParticles());
		StartCoroutine(HideUpgradeParticles());
	}

	public IEnumerator HideUpgradeParticles() {

		foreach (var inst in ProductItem.allInstances)
		{
			inst.HideUpgradeParticles();
		}
		yield break;
	}

	/// <summary>
	/// Hides particles while the info panel is visible and restores them when it closes.
	/// </summary>
	public void OnInfoShowen( bool show ) {
		instance.infoPanelVisible = show;
		if (show) {
			DeactivateParticles();
		} else {
			ActivateParticles();
		}
	}

	public void IsDragging(bool dragging) {
		instance.dragging = dragging;
	}

	/// <summary>
	/// Runs the deferred page-count refresh after this frame's layout, then re-evaluates the deck
	/// state.
	/// </summary>
	void LateUpdate()
	{
		if (m_needToRefreshCounter)
		{
			m_needToRefreshCounter = false;
            RefreshPageCount();
            RefreshVisibilityButtons();
        }
		CheckBattleDeck();
	}

	public void RefreshPageCountDelayed()
	{
		m_needToRefreshCounter = true;
    }

	/// <summary>
	/// Page count is the child count divided by page size, rounded up: 11 cards at 8 per page give
	/// 2 pages. When the count changes, the current page is pulled back into range (with 0 pages,
	/// SelectPage clamps -1 to 0) and the bullets are rebuilt.
	/// </summary>
	public void RefreshPageCount()
	{
		if (!pageGrid) return;
		var oldCount = m_pagesCount;
		var children = pageGrid.GetChildList();
		var childCount = children.Count;
		m_pagesCount = Mathf.CeilToInt( childCount / (float) maxPerPage );
		if (oldCount != m_pagesCount)
		{
			if (m_currentPage >= m_pagesCount)
				SelectPage( m_pagesCount - 1);
			if (pageBullets)
				pageBullets.InitBullets( m_pagesCount, m_currentPage );
		}
	}

	/// <summary>
	/// Runs every frame from LateUpdate. It shows the heal control whenever any slot card is
	/// damaged, and the apply button only when at least one leader or unit slot is filled and
	/// nothing needs healing.
	/// </summary>
	public void CheckBattleDeck()
	{
		var mainBarracks = BuildingManager.mainBarracks;
		var healSkulls = 0;
		
		// Calculate total time
		var totalTime = mainBarracks.Data.GetTotalQueueTimeLeft( false );
		var hasToHeal = false;
		int units_to_require = 0;
		
		for (int i = 0; i < SelectionSlots.instance.slots.Length; i++)
		{
			var cell = SelectionSlots.instance.slots[i];
			var cardName = cell.cardName;			
			if (cardName == eCardName.NONE) continue;
			
			var pc = CardManager.GetPlayerCardWithName( cardName ) ;
            if (pc == null)
            {
                continue;
            }

			if ( pc.IsDamaged() ) {
				hasToHeal = true;
				// Cards already training are marked as needing a heal but add no time or cost, as
				// in HealAllCardsCoroutine.
				if ( mainBarracks.Data.IsTraining( cardName ) == false )
				{
					var healTime = new TimeSpan( 0, 0, Mathf.CeilToInt(CardManager.GetHealingTime(cardName))) ;
					totalTime = totalTime.Add(healTime);
					
					// Calculate costs
					var cardPrice = CardManager.GetHealingCost(cardName);
					if (cardPrice != null) {

						healSkulls += cardPrice.Get(InGameCurrency.SKULLS);

						var cost_gold = cardPrice.Get( InGameCurrency.GOLD );
						healSkulls += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.GOLD,
							cost_gold
						);
						
						var cost_rum = cardPrice.Get( InGameCurrency.RUM );
						healSkulls += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType .RUM, 
							cost_rum
						);
					}
				}
			}

			if ( cell.cardType == eCardType.LEADER || cell.cardType == eCardType.UNIT ) {
				units_to_require += 1;
			}
			
		}

		ShowInstaHeal( hasToHeal );
		var canShowApplyButton = (units_to_require > 0) && (hasToHeal == false);

		if ( NGUITools.GetActive( applyButton ) != canShowApplyButton )
		{
			NGUITools.SetActive( applyButton, canShowApplyButton );
		}
		
		if (hasToHeal)
		{
			var stringCache = new System.Text.StringBuilder();
			
			if ( instantHealPriceLabel) {
							
				// The queued time is converted to skulls only here, when the price label exists.
				healSkulls += NetworkManager.Instance.ResourceToSkulls(NetworkManager.ResourceToSkullsType.TIME, totalTime.TotalMinutes * 60);
				
				stringCache.Length = 0;
				// A total of zero skulls shows the localised free text instead of a number.
				if ( healSkulls > 0 )
				{
					stringCache.AppendNumber( healSkulls );
				}
				else {
					stringCache.Append( Language.Get("PRICE_LABEL_FREE" , sheet:"Text" ) );
				}
				instantHealPriceLabel.text = stringCache.ToString();
			}
		}
			
		
		// Damaged cards get a nearly transparent dark-red tint, the damaged background and the
		// healing icon; healthy cards get white.
		for (int i = 0, imax = ProductItem.allInstances.Count; i < imax; ++i)
		{
			var cell = ProductItem.allInstances[i];
			var pc = CardManager.GetPlayerCardWithName( cell.cardName ) ;
            if (pc == null)
            {
                continue;
            }
			var isDmg = pc.IsDamaged();
			if (cell.imageSprite)
				cell.imageSprite.color = isDmg ? new Color32(154, 18, 18, 5) : new Color32( 255, 255, 255, 255 );
			if (cell.backgroundDamagedSprite) {
				if ( NGUITools.GetActive( cell.backgroundDamagedSprite ) != isDmg ) {
					NGUITools.SetActive( cell.backgroundDamagedSprite.cachedGameObject, isDmg );
				}
			}
			cell.SetHealingIcon( isDmg );
		}
	}
}
