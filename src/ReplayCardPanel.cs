/*
 * Rebuilds a grid of non-interactive replay card items whenever CardManager marks the replay cards
 * as dirty, checking that flag every frame. A rebuild clears the flag, destroys every existing
 * grid child, instantiates one half-scale prefab for each non-null card and repositions the grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayCardPanel : MonoBehaviour
{
	[Header("Replay cards")]
	public UIGrid _cardGrid;

	public GameObject cardPrefab;

	private void OnDestroy()
	{
	}

	private void OnEnable()
	{
	}

	private void Update()
	{
		if (CardManager.IsReplayCardDirty)
		{
			RefreshCards();
		}
	}

	private void RefreshCards()
	{
		// The flag is cleared before the prefab check, so a missing prefab or grid does not cause
		// a retry on every frame.
		CardManager.IsReplayCardDirty = false;
		if (!cardPrefab || !_cardGrid)
		{
			return;
		}
		Transform transform = _cardGrid.transform;
		while (transform.childCount > 0)
		{
			NGUITools.Destroy(transform.GetChild(0).gameObject);
		}
		using (List<PlayerCard>.Enumerator enumerator = CardManager.ReplayCards.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PlayerCard current = enumerator.Current;
				if (current != null)
				{
					GameObject gameObject = Object.Instantiate(cardPrefab);
					Transform transform2 = gameObject.transform;
					transform2.parent = transform;
					transform2.ResetLocal();
					transform2.localScale = new Vector3(0.5f, 0.5f, 0.5f);
					ProductItem component = gameObject.GetComponent<ProductItem>();
					if ((bool)component)
					{
						component.Init(current.Name, current);
						component.interactable = false;
						// A very long delay, so that press-and-hold never fires in practice.
						component.pressAndHoldDelay = 10000000f;
						component.DisablePressAndHold();
					}
				}
			}
		}
		_cardGrid.Reposition();
	}
}
