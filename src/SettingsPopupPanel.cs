using UnityEngine;

/// <summary>
/// Base of the popups of the settings screen (language, graphics, credits, linking). The popup's
/// content sits under guiContainer, which the settings tabs hide; openButton, when set, opens it.
/// tabbedPanel is the settings window around the popup.
/// </summary>
public class SettingsPopupPanel : MonoBehaviour
{
	public GameObject guiContainer;

	public GameObject openButton;

	[HideInInspector]
	public TabbedPanel tabbedPanel;

	protected virtual void Start()
	{
		if (guiContainer == null)
		{
			guiContainer = gameObject;
		}
		tabbedPanel = NGUITools.FindInParents<TabbedPanel>(gameObject);
		if (openButton)
		{
			UIEventListener.Get(openButton).onClick += OnOpenButton;
		}
	}

	protected virtual void OnDestroy()
	{
		if (openButton)
		{
			UIEventListener.Get(openButton).onClick -= OnOpenButton;
		}
	}

	private void OnOpenButton(GameObject button)
	{
		OpenPanel();
	}

	/// <summary>
	/// Shows the popup's content.
	/// </summary>
	public virtual void OpenPanel()
	{
		if (guiContainer)
		{
			NGUITools.SetActive(guiContainer, true);
		}
	}
}
