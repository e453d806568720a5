using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a UI element a tutorial can point at (a button, a card, a shop row). The descriptor says
/// what the element is. While TutorialsManager asks for that descriptor to be highlighted, the
/// element carries a highlight arrow (or a finger moving to the paired target element); a click on
/// the element is reported to TutorialsManager. Buildings carry no element: a highlighted BUILDING
/// descriptor puts the 3D highlight on the building itself.
/// </summary>
public class TutorialElement : MonoBehaviour
{
	public TutorialElementDescriptor descriptor = new TutorialElementDescriptor();

	private static List<TutorialElement> s_elements = new List<TutorialElement>();

	private static bool s_listening;

	/// <summary>
	/// The building objects that carry a 3D highlight, by the descriptor that asked for it.
	/// </summary>
	private static Dictionary<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, GameObject> s_buildingHighlights = new Dictionary<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, GameObject>();

	/// <summary>
	/// The highlight this element shows, and the object it is registered under in GUIManager (this
	/// element, or the paired target); null while none is shown.
	/// </summary>
	private Tuple<TutorialElementDescriptor, TutorialElementDescriptor> m_highlight;

	private GameObject m_highlighted;

	private void OnEnable()
	{
		if (!s_elements.Contains(this))
		{
			s_elements.Add(this);
		}
	}

	private void OnDisable()
	{
		s_elements.Remove(this);
		RemoveHighlight();
	}

	private void OnClick()
	{
		if (TutorialsManager.Instance == null)
		{
			return;
		}
		TutorialElementDescriptor source = descriptor;
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = TutorialsManager.Instance.ShouldHighlight(ref source);
		if (highlight != null)
		{
			descriptor.clickAmount = highlight.First.clickAmount + 1;
		}
		else
		{
			descriptor.clickAmount++;
		}
		TutorialsManager.Instance.TutorialElementClicked(descriptor);
		if (m_highlighted != null && GUIManager.Instance != null)
		{
			GUIManager.Instance.SetTutorialHighlightClickAmount(m_highlighted.GetInstanceID(), Mathf.Max(0, TutorialsManager.Instance.GetRequiredAmount(ref source) - descriptor.clickAmount));
		}
	}

	/// <summary>
	/// Called once a frame by GUIManager: every live element shows or drops its highlight to match
	/// what TutorialsManager asks for now.
	/// </summary>
	public static void UpdateTutorialElements()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
		{
			return;
		}
		if (!s_listening)
		{
			s_listening = true;
			TutorialsManager.onElementHighlightAdded += OnElementHighlightAdded;
			TutorialsManager.onElementHighlightRemoved += OnElementHighlightRemoved;
		}
		for (int i = s_elements.Count - 1; i >= 0; i--)
		{
			TutorialElement element = s_elements[i];
			if (element == null)
			{
				s_elements.RemoveAt(i);
				continue;
			}
			element.UpdateHighlight();
		}
	}

	private void UpdateHighlight()
	{
		TutorialElementDescriptor source = descriptor;
		Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight = TutorialsManager.Instance.ShouldHighlight(ref source);
		if (highlight == m_highlight)
		{
			return;
		}
		RemoveHighlight();
		if (highlight == null)
		{
			return;
		}
		GameObject target = gameObject;
		GameObject from = null;
		if (highlight.Second != null)
		{
			// The finger waits until the element it moves to exists.
			TutorialElement targetElement = Find(highlight.Second);
			if (targetElement == null)
			{
				return;
			}
			target = targetElement.gameObject;
			from = gameObject;
		}
		m_highlight = highlight;
		int clicksLeft = Mathf.Max(0, highlight.First.requiredAmount - highlight.First.clickAmount);
		if (GUIManager.Instance.AddTutorialHighlight(target, from, highlight.First.DestroyOnDisable, highlight.First.hlBehaviour, clicksLeft) != null)
		{
			m_highlighted = target;
		}
	}

	private void RemoveHighlight()
	{
		m_highlight = null;
		if (m_highlighted == null)
		{
			return;
		}
		if (GUIManager.Instance != null)
		{
			GUIManager.Instance.RemoveTutorialHighlight(m_highlighted.GetInstanceID());
		}
		m_highlighted = null;
	}

	private static TutorialElement Find(TutorialElementDescriptor wanted)
	{
		for (int i = 0; i < s_elements.Count; i++)
		{
			TutorialElement element = s_elements[i];
			if (element != null && element.descriptor == wanted)
			{
				return element;
			}
		}
		return null;
	}

	private static void OnElementHighlightAdded(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight, bool isClickable)
	{
		if (highlight == null || highlight.First == null || highlight.First.element != eHLElement.BUILDING || GUIManager.Instance == null)
		{
			return;
		}
		GameObject building = highlight.First.objectRef;
		if (building == null)
		{
			List<Building> candidates = Building.GetAllBuildingsByType(highlight.First.buildingType);
			for (int i = 0; i < candidates.Count; i++)
			{
				Building candidate = candidates[i];
				if (candidate == null || candidate.Destroyed || candidate.enemyBuilding || candidate.friendBuilding)
				{
					continue;
				}
				// A level is the one an upgrade is to reach: the building to show is one below it.
				if (highlight.First.level != -1 && candidate.Level >= highlight.First.level)
				{
					continue;
				}
				building = candidate.gameObject;
				break;
			}
		}
		if (building == null)
		{
			return;
		}
		GUIManager.Instance.AddTutorial3DHighlight(building, highlight.First.hlBehaviour, true, 1f);
		s_buildingHighlights[highlight] = building;
	}

	private static void OnElementHighlightRemoved(Tuple<TutorialElementDescriptor, TutorialElementDescriptor> highlight)
	{
		GameObject building;
		if (highlight == null || !s_buildingHighlights.TryGetValue(highlight, out building))
		{
			return;
		}
		s_buildingHighlights.Remove(highlight);
		if (building != null && GUIManager.Instance != null)
		{
			GUIManager.Instance.RemoveTutorialHighlight(building.GetInstanceID());
		}
	}
}
