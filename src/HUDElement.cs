using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on each HUD widget (a counter, a button) with the eHUDElement it stands for. The static
/// calls decide what the player sees: an element shows only when it is unlocked (tutorials unlock
/// the HUD piece by piece) and asked to be shown, and not while the HUD or its buttons are hidden
/// for a window. The state is kept per eHUDElement, so a widget created later picks it up.
/// </summary>
public class HUDElement : MonoBehaviour
{
	public eHUDElement element = eHUDElement.NONE;

	/// <summary>
	/// Optional copy of this widget elsewhere on screen that appears and disappears with it.
	/// </summary>
	public CloneHUDElementReceiver clone;

	private static Dictionary<eHUDElement, List<HUDElement>> s_instances = new Dictionary<eHUDElement, List<HUDElement>>(HudElementComparer.Instance);

	private static HashSet<eHUDElement> s_unlocked = new HashSet<eHUDElement>(HudElementComparer.Instance);

	/// <summary>
	/// Elements asked to be hidden; every other element is asked to be shown.
	/// </summary>
	private static HashSet<eHUDElement> s_hidden = new HashSet<eHUDElement>(HudElementComparer.Instance) { eHUDElement.RETREAT_LABEL };

	/// <summary>
	/// Buttons HideAllHudButtons put away, to be brought back by ShowAllHudButtons.
	/// </summary>
	private static HashSet<eHUDElement> s_hiddenButtons = new HashSet<eHUDElement>(HudElementComparer.Instance);

	private static readonly eHUDElement[] s_buttons =
	{
		eHUDElement.CHAT, eHUDElement.CONSTRUCTION, eHUDElement.MAP, eHUDElement.SETTINGS, eHUDElement.BLACK_MARKET,
		eHUDElement.BATTLE_LOG, eHUDElement.BATTLE_MENU, eHUDElement.FRIENDS, eHUDElement.TOPLIST, eHUDElement.SHOW_ME_HOW,
		eHUDElement.SOCIAL_HUB, eHUDElement.PEARL_SHOP, eHUDElement.GANG, eHUDElement.SPECIAL_OFFERS, eHUDElement.OPEN_CHEST,
		eHUDElement.GET_CHEST, eHUDElement.SWITCH, eHUDElement.CONSUMABLES
	};

	/// <summary>
	/// Kept on screen by HideHud(false), so a shop still shows what the player can pay with.
	/// </summary>
	private static readonly eHUDElement[] s_currencies = { eHUDElement.GOLD, eHUDElement.RUM, eHUDElement.SKULLS };

	/// <summary>
	/// Shown only when asked for one by one, never by ShowHud or ShowElement(ALL).
	/// </summary>
	private static readonly eHUDElement[] s_onRequestOnly = { eHUDElement.RETREAT_LABEL };

	private void Awake()
	{
		List<HUDElement> list;
		if (!s_instances.TryGetValue(element, out list))
		{
			list = new List<HUDElement>();
			s_instances[element] = list;
		}
		list.Add(this);
		Apply();
	}

	private void OnDestroy()
	{
		List<HUDElement> list;
		if (s_instances.TryGetValue(element, out list))
		{
			list.Remove(this);
		}
	}

	private void Apply()
	{
		bool visible = IsVisible(element);
		if (gameObject.activeSelf != visible)
		{
			NGUITools.SetActive(gameObject, visible);
		}
		if (clone != null)
		{
			if (visible)
			{
				clone.Show();
			}
			else
			{
				clone.Hide();
			}
		}
	}

	private static bool IsVisible(eHUDElement e)
	{
		return s_unlocked.Contains(e) && !s_hidden.Contains(e);
	}

	private static void Refresh(eHUDElement e)
	{
		List<HUDElement> list;
		if (!s_instances.TryGetValue(e, out list))
		{
			return;
		}
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (list[i] == null)
			{
				list.RemoveAt(i);
				continue;
			}
			list[i].Apply();
		}
	}

	private static IEnumerable<eHUDElement> Expand(eHUDElement e)
	{
		if (e != eHUDElement.ALL)
		{
			yield return e;
			yield break;
		}
		foreach (eHUDElement value in System.Enum.GetValues(typeof(eHUDElement)))
		{
			if (value != eHUDElement.NONE && value != eHUDElement.ALL)
			{
				yield return value;
			}
		}
	}

	private static bool IsOnRequestOnly(eHUDElement e)
	{
		return System.Array.IndexOf(s_onRequestOnly, e) >= 0;
	}

	/// <summary>
	/// Shows (or, with false, hides) the element; ALL stands for every element. A locked element
	/// stays hidden until it is unlocked.
	/// </summary>
	public static void ShowElement(eHUDElement e, bool show = true)
	{
		foreach (eHUDElement value in Expand(e))
		{
			if (show && e == eHUDElement.ALL && IsOnRequestOnly(value))
			{
				continue;
			}
			s_hiddenButtons.Remove(value);
			if (show)
			{
				s_hidden.Remove(value);
			}
			else
			{
				s_hidden.Add(value);
			}
			Refresh(value);
		}
	}

	public static void HideElement(eHUDElement e)
	{
		ShowElement(e, false);
	}

	/// <summary>
	/// With unlock false the element is locked instead.
	/// </summary>
	public static void Unlock(eHUDElement e, bool unlock = true)
	{
		foreach (eHUDElement value in Expand(e))
		{
			if (unlock)
			{
				s_unlocked.Add(value);
			}
			else
			{
				s_unlocked.Remove(value);
			}
			Refresh(value);
		}
	}

	/// <summary>
	/// With lockElement false the element is unlocked instead.
	/// </summary>
	public static void Lock(eHUDElement e, bool lockElement = true)
	{
		Unlock(e, !lockElement);
	}

	public static void UnlockAll()
	{
		Unlock(eHUDElement.ALL, true);
	}

	/// <summary>
	/// Locks every element again, as for a player who has not started the tutorial.
	/// </summary>
	public static void ResetUnlocked()
	{
		Unlock(eHUDElement.ALL, false);
	}

	public static bool IsUnlocked(eHUDElement e)
	{
		return s_unlocked.Contains(e);
	}

	/// <summary>
	/// True while a widget of the element is switched on.
	/// </summary>
	public static bool IsElementActive(eHUDElement e)
	{
		List<HUDElement> list;
		if (!s_instances.TryGetValue(e, out list))
		{
			return false;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].gameObject.activeSelf)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Destroys the element's widgets for good.
	/// </summary>
	public static void RemoveInstance(eHUDElement e)
	{
		List<HUDElement> list;
		if (!s_instances.TryGetValue(e, out list))
		{
			return;
		}
		s_instances.Remove(e);
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null)
			{
				Destroy(list[i].gameObject);
			}
		}
	}

	/// <summary>
	/// Puts the HUD buttons away while a window covers the screen; the counters stay.
	/// </summary>
	public static void HideAllHudButtons()
	{
		for (int i = 0; i < s_buttons.Length; i++)
		{
			eHUDElement value = s_buttons[i];
			if (!s_hidden.Contains(value))
			{
				s_hidden.Add(value);
				s_hiddenButtons.Add(value);
				Refresh(value);
			}
		}
	}

	/// <summary>
	/// Brings back the buttons HideAllHudButtons put away.
	/// </summary>
	public static void ShowAllHudButtons()
	{
		List<eHUDElement> restore = new List<eHUDElement>(s_hiddenButtons);
		s_hiddenButtons.Clear();
		for (int i = 0; i < restore.Count; i++)
		{
			s_hidden.Remove(restore[i]);
			Refresh(restore[i]);
		}
	}

	/// <summary>
	/// Puts the whole HUD away; without hideCurrencies, gold, rum and skulls stay on screen.
	/// </summary>
	public static void HideHud(bool hideCurrencies)
	{
		foreach (eHUDElement value in Expand(eHUDElement.ALL))
		{
			if (!hideCurrencies && System.Array.IndexOf(s_currencies, value) >= 0)
			{
				continue;
			}
			if (!s_hidden.Contains(value))
			{
				s_hidden.Add(value);
				Refresh(value);
			}
		}
	}

	/// <summary>
	/// Shows the whole HUD again: every unlocked element, whatever hid it before.
	/// </summary>
	public static void ShowHud()
	{
		ShowElement(eHUDElement.ALL, true);
	}
}
