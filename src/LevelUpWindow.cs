/*
 * Shows a level-up reward chest that opens when the window is clicked or by itself after five
 * seconds. Opening, in OnContinue, unhooks the window click, removes the AwesomeGUIAnimations
 * component, plays the pressed animation and reveals the close button and text container. Callers
 * fill the labels through the setters, and destroying the window notifies UniRateListener of the
 * level-up.
 */
using UnityEngine;

public class LevelUpWindow : MonoBehaviour
{
	public static LevelUpWindow instance = null;
	
	public UILabel m_TitleLabel;
	public UILabel m_LevelLabel;
	public UILabel m_GoldLabel;
	public UILabel m_SkullLabel;
	public UILabel m_RumLabel;
	public GameObject m_SkullImage;

	GameObject m_CloseButton = null;	// Close button to turn of the animation and reveal the buttons
	GameObject m_TextContainer = null;	// The container for all the text that will be faded in.

	GameObject m_Window = null;
	Animator m_Animator = null;
	AwesomeGUIAnimations m_AGA = null;


	void OnDestroy()
	{
		instance = null;
		if (m_Window)
			UIEventListener.Get(m_Window).onClick -= OnContinue;
		
		if ( UniRateListener.instance != null )
			UniRateListener.instance.LevelUp();
	}
	
	void Awake()
	{
		instance = this;

		m_Animator = GetComponent<Animator>();
		if (m_Animator != null)
			m_Animator.Play("Level_Up_Chest_Idle");

		m_Window = this.gameObject;
		UIEventListener.Get(m_Window).onClick += OnContinue;

		m_AGA = GetComponent<AwesomeGUIAnimations>();

		// Get the two childed objects
		Transform tmpTransform;
		tmpTransform = transform.FindChild("CloseButton");
		m_CloseButton = (tmpTransform != null) ? tmpTransform.gameObject : null;
		tmpTransform = transform.FindChild("Container");
		m_TextContainer = (tmpTransform != null) ? tmpTransform.gameObject : null;

		// A click does not cancel this call, so OnContinue can run again; m_Window is null by
		// then, so only the animation and activation steps repeat.
		Invoke("OpenTheChestForMe", 5f);

		// When the level-up panel is the current in-game panel, that panel is hidden and the close
		// button gets no click handler here.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.LEVEL_UP)
			GUIManager.Instance.HideCurrentInGamePanel();
		else
			UIEventListener.Get(m_CloseButton).onClick += CloseButtonClick;
	}

	void CloseButtonClick( GameObject go )
	{
		Object.Destroy( gameObject );
		UIEventListener.Get(m_CloseButton).onClick -= CloseButtonClick;
	}
	
	void OpenTheChestForMe()
	{
		OnContinue( null );
	}
					
	void OnContinue( GameObject obj )
	{
		if (m_Window)
			UIEventListener.Get(m_Window).onClick -= OnContinue;
		m_Window = null;
		
		if (m_AGA)
			Destroy(m_AGA);
		
		if (m_Animator != null)
			m_Animator.Play("Level_Up_Chest_Pressed");
		
		if (m_CloseButton)
			NGUITools.SetActive( m_CloseButton, true );

		if (m_TextContainer)
			NGUITools.SetActive( m_TextContainer, true );
	}
	
	public void SetTitleText(string text)
	{
		if (m_TitleLabel != null)
			m_TitleLabel.text = text;
	}

	public void SetLevelText(string text)
	{
		if (m_LevelLabel != null)
			m_LevelLabel.text = text ;
	}

	internal void SetRewardTexts(int gold, int rum, int skull)
	{
		if (m_GoldLabel)
		{
			m_GoldLabel.text = gold.ToString();
		}
		
		if (m_SkullLabel)
		{
			// A zero or negative skull reward hides both the skull count and its image, while gold
			// and rum are always written, even when zero.
			if (skull > 0)
			{
				m_SkullLabel.text = skull.ToString();
			}
			else
			{
				NGUITools.SetActive(m_SkullLabel.gameObject, false);
				if (m_SkullImage)
				{
					NGUITools.SetActive(m_SkullImage, false);
				}
			}
		}

		if (m_RumLabel)
		{
			m_RumLabel.text = rum.ToString();
		}
	}
}
