/*
 * Builds and drives a paged card screen: on Start it subscribes to card updates and scroll events,
 * then lays out one card item per distinct card name across pages of eight inside a centered
 * scroll view. Page navigation keeps currentProductPageIndex in step with the centered page, the
 * page bullets and the arrow buttons. Upgrade particles on the current page switch to Big when
 * centering finishes and to Small when a drag starts, a page is stepped or the info panel opens.
 * allProductItems and allPageItems are indexed by the same page number, so the current index must
 * be valid in both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlacksmithScreen : MonoBehaviour
{
	public static BlacksmithScreen instance = null;

	[Header("Label")]
	public UILabel nameLabel;

	[Header("Page")]
	public UIGrid pageGrid;
	public UIScrollView pageScroll;
	public PageBullets pageBullets;
	public GameObject pagePrefab;
	public GameObject cardPrefab;

	[Header("Window")]
	public UISprite frame;
	public UISprite background;

	[Header("Buttons")]
	public GameObject nextButton;
	public GameObject previousButton;

	#region Fields
	public List<List<ProductItem>> allProductItems = new List<List<ProductItem>>();

	public bool infoPanelVisible = false;

	private List<Tuple<Transform, GameObject, UIGrid>> allPageItems = new List<Tuple<Transform, GameObject, UIGrid>>();

	private int currentProductPageIndex = 0;
	#endregion

	#region Methods

	#region Unity
	/// <summary>
	/// A second screen destroys its own GameObject and returns, so instance keeps pointing at the
	/// first one.
	/// </summary>
	void Awake ()
	{
		if (instance)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
	}

	void OnDestroy ()
	{
		if (instance == this)
		{
			instance = null;
			CardManager.onCardUpdated -= OnCardUpdated;
		}
	}

	void Start ()
	{
		CardManager.onCardUpdated += OnCardUpdated;

		// Big particles come back when centering finishes, and Small particles are set as soon as
		// the user starts dragging.
		if (pageScroll)
		{
			pageScroll.centerOnChild.onFinished += ActivateParticles;
			pageScroll.onDragStarted += DeactivateParticles;
		}

		InitPages();
	}
	#endregion

	public void SelectPage (int index)
	{
		// An out-of-range index is ignored, leaving both the centered page and the index
		// unchanged.
		if (index < 0 || index >= allPageItems.Count)
		{
			return;
		}

		if (pageScroll && pageScroll.centerOnChild)
		{
			var currentPage = allPageItems[index];
			pageScroll.centerOnChild.CenterOn(currentPage.Item1);
		}

		currentProductPageIndex = index;
	}

	public void SelectNextPage ()
	{
		currentProductPageIndex++;
		// Clamps at the last page. For example, with 3 pages and index 2, the index stays 2 and
		// page 2 is centered again.
		if (currentProductPageIndex >= allPageItems.Count)
		{
			currentProductPageIndex = allPageItems.Count - 1;
		}

		if (pageScroll && pageScroll.centerOnChild)
		{
			Tuple<Transform, GameObject, UIGrid> currentPage = allPageItems[currentProductPageIndex];
			pageScroll.centerOnChild.CenterOn(currentPage.Item1);
		}

		DeactivateParticles();
	}

	public void SelectPreviousPage ()
	{
		currentProductPageIndex--;
		// Clamps at page 0, so stepping back from the first page only recenters it.
		if (currentProductPageIndex < 0)
		{
			currentProductPageIndex = 0;
		}

		if (pageScroll && pageScroll.centerOnChild)
		{
			Tuple<Transform, GameObject, UIGrid> currentPage = allPageItems[currentProductPageIndex];
			pageScroll.centerOnChild.CenterOn(currentPage.Item1);
		}

		DeactivateParticles();
	}

	public void DeactivateParticles ()
	{
		StopCoroutine(HideUpgradeParticles());
		StartCoroutine(HideUpgradeParticles());
	}

	public IEnumerator HideUpgradeParticles ()
	{
		// Switches every item on the current page to Small particles. This relies on
		// currentProductPageIndex being below the count of lists in allProductItems.
		foreach (ProductItem allProductItem in allProductItems[currentProductPageIndex])
		{
			allProductItem.ActivateUpgradeParticles(ProductItem.CardUpgradeParticles.Small);
		}

		yield return null;
	}

	public void ActivateParticles ()
	{
		// While the info panel is shown, Big particles stay off until OnInfoShowen(false) clears
		// the flag.
		if (infoPanelVisible)
		{
			return;
		}

		StopCoroutine(ShowUpgradeParticles());
		StartCoroutine(ShowUpgradeParticles());
	}

	public IEnumerator ShowUpgradeParticles ()
	{
		if (allProductItems[currentProductPageIndex].Count > 0)
		{
			foreach (ProductItem allProductItem in allProductItems[currentProductPageIndex])
			{
				allProductItem.ActivateUpgradeParticles(ProductItem.CardUpgradeParticles.Big);
			}
		}

		yield break;
	}

	public void OnInfoShowen (bool shown)
	{
		// Writes through the static instance rather than this, so the flag and particles of the
		// registered screen change.
		instance.infoPanelVisible = shown;

		if (shown)
		{
			instance.DeactivateParticles();
		}
		else
		{
			instance.ActivateParticles();
		}
	}

	private void OnFinishScrollPages (GameObject center)
	{
		if (pageScroll == null)
		{
			return;
		}

		if (pageGrid == null)
		{
			return;
		}

		if (pageScroll.centerOnChild)
		{
			// Finds the centered page's position among the grid children. If none matches, the
			// previous index is kept.
			List<Transform> pages = pageGrid.GetChildList();
			for (int i = 0; i < pages.Count; i++)
			{
				GameObject go = pages[i].gameObject;

				if (pageScroll.centerOnChild.centeredObject != go)
				{
					continue;
				}

				currentProductPageIndex = i;
				break;
			}
		}

		if (pageBullets)
		{
			pageBullets.SetPage(currentProductPageIndex);
		}

		RefreshArrowButtonsActive();
	}

	private void RefreshArrowButtonsActive ()
	{
		// Hides previous on page 0 and next on the last page. For example, with 3 pages at index
		// 2, only previous stays active.
		NGUITools.SetActive(previousButton, currentProductPageIndex != 0);
		NGUITools.SetActive(nextButton, currentProductPageIndex < allPageItems.Count - 1);
	}

	private void InitPages ()
	{
		InitAllProductPages();
	}

	private void InitAllProductPages ()
	{
		if (pageGrid == null)
		{
			return;
		}

		if (pageScroll == null)
		{
			return;
		}

		if (pageScroll.centerOnChild)
		{
			// Plain assignment replaces any onCenter handler already set on the centering
			// component.
			pageScroll.centerOnChild.onCenter = OnFinishScrollPages;
		}

		const int itemsPerPage = 8;
		const int extra = 1;

		int maxAllProductTemplates = CardManager.AllCards.Count;

		// Integer division plus one extra page: 20 cards give 1 + 20/8 = 3 pages, and 16 cards
		// also give 3, leaving the last page empty.
		int pageCount = extra + maxAllProductTemplates / itemsPerPage;

		for (int i = 0; i < pageCount; i++)
		{
			allProductItems.Add(new List<ProductItem>());
		}

		Transform gridTransform = pageGrid.transform;

		// Only pages missing from allPageItems are created, so earlier pages are reused.
		for (int i = allPageItems.Count; i < pageCount; i++)
		{
			GameObject page = Instantiate(pagePrefab);
			page.name = i.ToString();
			Transform pageTransform = page.transform;
			pageTransform.parent = gridTransform;
			pageTransform.ResetLocal();

			UIGrid pageItemGrid = pageTransform.GetComponentInChildren<UIGrid>();

			allPageItems.Add(new Tuple<Transform, GameObject, UIGrid>(pageTransform, page, pageItemGrid));
		}


		int j;


		for (j = 0; j < allPageItems.Count; j++)
		{
			Tuple<Transform, GameObject, UIGrid> pageObject = allPageItems[j];


			// Pages at or beyond pageCount are hidden.
			NGUITools.SetActive(pageObject.Item2, (j < pageCount));

			Transform allProductTab = pageObject.Item3.transform;
			while (allProductTab.childCount > 0)
			{
				Transform child = allProductTab.GetChild(0);

				// Detaching each child before Destroy drops childCount at once, because Destroy is
				// deferred to the end of the frame. Without it this loop would never end.
				child.parent = null;
				Destroy(child.gameObject);
			}
		}


		int itemsCount = 0;
		// Owned card names come first, then the remaining catalog names, with each name listed
		// only once.
		List<eCardName> cards = new List<eCardName>();

		for (int i = 0; i < CardManager.PlayersCards.Count; i++)
		{
			PlayerCard pc = CardManager.PlayersCards[i];
			if (!cards.Contains(pc.Name))
			{
				cards.Add(pc.Name);
			}
		}

		for (int i = 0; i < CardManager.AllCards.Count; i++)
		{
			CardData cardData = CardManager.AllCards[i];
			if (!cards.Contains(cardData.GetCardName()))
			{
				cards.Add(cardData.GetCardName());
			}
		}


		for (int i = 0; i < cards.Count; i++)
		{
			eCardName productTemplate = cards[i];
			GameObject item = Instantiate(cardPrefab);
			Transform itemTransform = item.transform;

			// Eight items fill each page. For example, the ninth card (itemsCount 8) goes to page
			// 1.
			int pageIndex = itemsCount++ / itemsPerPage;
			Tuple<Transform, GameObject, UIGrid> pageObject = allPageItems[pageIndex];
			itemTransform.parent = pageObject.Item3.transform;
			itemTransform.ResetLocal();

			ProductItem productItem = item.GetComponent<ProductItem>();
			if (productItem)
			{
				productItem.Init(productTemplate, CardManager.GetPlayerCardWithName(productTemplate));
			}

			allProductItems[pageIndex].Add(productItem);
		}


		for (j = 0; j < pageCount; j++)
		{
			Tuple<Transform, GameObject, UIGrid> pageObject = allPageItems[j];
			if (pageObject.Item3)
			{
				// Turns smooth animation off so items snap into place, then restores the grid's
				// own setting.
				bool animateSmoothly = pageObject.Item3.animateSmoothly;
				pageObject.Item3.animateSmoothly = false;

				pageObject.Item3.Reposition();

				pageObject.Item3.animateSmoothly = animateSmoothly;
			}
		}

		pageGrid.Reposition();

		// The screen always opens on page 0, with the bullets and arrows set to match.
		currentProductPageIndex = 0;
		if (pageBullets)
		{
			pageBullets.InitBullets(pageCount, currentProductPageIndex);
		}

		RefreshArrowButtonsActive();
	}

	private void OnCardUpdated (eCardName cardType)
	{
		// NONE has no item to refresh.
		if (cardType == eCardName.NONE)
		{
			return;
		}

		// Re-initialises only the first ProductItem instance whose cardName matches, then stops.
		for (int i = 0, count = ProductItem.allInstances.Count; i < count; i++)
		{
			ProductItem productItem = ProductItem.allInstances[i];
			if (productItem.cardName != cardType)
			{
				continue;
			}

			productItem.Init(cardType, CardManager.GetPlayerCardWithName(cardType));
			break;
		}
	}

	#endregion
}
