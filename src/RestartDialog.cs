/*
 * Error and update dialog. Awake registers the static instance, stops particle effects on other
 * screens and fills in a default connection error message. Init then replaces the title, message
 * and button texts from localisation keys built from one prefix. For an update notice, Init also
 * switches Restart from restarting the game to opening the external store.
 */
using System;
using UnityEngine;

public class RestartDialog : MonoBehaviour
{
    public static RestartDialog instance;
    public UILabel m_Title, m_Message, m_ButtonLabel;
    public GameObject RestartButton;

    private bool _isUpToDate;

    void Awake()
    {
		instance = this;
        if(BlacksmithScreen.instance)
            BlacksmithScreen.instance.DeactivateParticles();
        if(SquadSelectionScreen.instance)
            SquadSelectionScreen.instance.DeactivateParticles();
        if(CardDetailsPanel.instance)
            CardDetailsPanel.instance.ShowUpgradeParticles(false);
		
		// Default text with the quoted {X} placeholder removed, shown unless Init supplies a
		// message.
		m_Message.text = Language.Get("CONNECTION_ERROR_MESSAGE", "Backend").Replace("\"{X}\"", string.Empty);
    }
    
    void OnDestroy()
    {
        instance = null;
    }

    public void Restart()
    {
        // The flag is set only through Init with the key "UPDATE_AVAILABLE".
        if (_isUpToDate)
            NetworkManager.Instance.LaunchExternalStore();
        else
            GameManager.Instance.Restart();
    }

    void MakeUpToDate(string url)
    {
        _isUpToDate = true;

        if (string.IsNullOrEmpty(url))
        {
            // With no url the restart button is hidden.
            NGUITools.SetActive(RestartButton, false);
        }
    }

    public void Init(string key, string value, string detailedText)
    {
        if(m_Title != null)
            m_Title.text = Language.Get(key + "_TITLE", "Backend");

        if (m_Message != null)
        {
            // Keys are the prefix plus a suffix, for example "UPDATE_AVAILABLE" gives
            // "UPDATE_AVAILABLE_MESSAGE"; an empty result keeps the text already shown.
            string msg = Language.Get(key + "_MESSAGE", "Backend");
            if (!string.IsNullOrEmpty(msg))
            {
                m_Message.text = msg.Replace("{X}", value);
            }
        }

        if (m_ButtonLabel != null)
            m_ButtonLabel.text = Language.Get(key + "_BUTTON", "Backend");

        if(key == "UPDATE_AVAILABLE")
            MakeUpToDate(detailedText);
    }
}
