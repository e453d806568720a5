/*
 * Keeps a UILabel on this object showing the text for _key in _sheet, refreshing it at Awake and
 * whenever the language changes.
 */
using UnityEngine;

public class LocalizeLabel : MonoBehaviour
{
	public string _key;

	public string _sheet;

	private void UpdateText()
	{
		if (this._key != null && this._sheet != null)
		{
			UILabel component = base.GetComponent<UILabel>();
			if (component)
			{
				component.text = Language.Get(this._key, this._sheet);
			}
		}
	}

	private void Awake()
	{
		Language.onLanguageChanged = (System.Action)global::System.Delegate.Combine(Language.onLanguageChanged, new System.Action(this.UpdateText));
		this.UpdateText();
	}

	private void OnDestroy()
	{
		// Unsubscribing stops the static event from calling into a destroyed component.
		Language.onLanguageChanged = (System.Action)global::System.Delegate.Remove(Language.onLanguageChanged, new System.Action(this.UpdateText));
	}
}
