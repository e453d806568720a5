/*
 * Shows a popup whose title is set from localized text for one of three legal documents, and hides
 * the popup when its OK button is clicked. Start attaches the button handler and selects the EULA
 * title by default.
 */
using UnityEngine;

public class AboutPopupWindow : MonoBehaviour
{
    public enum Mode
    {
        EULA,
        PrivacyPolicy,
        TermsOfService
    }
    
    public GameObject	OKButton;
    public UILabel      titleLabel;
    public UILabel      textLabel;
    
    void Start()
    {
        if(OKButton != null)
        {
            UIEventListener.Get(OKButton).onClick += OKButtonClicked;
        }
        
        SetMode(Mode.EULA);
    }
    
    void OKButtonClicked(GameObject obj)
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void SetMode(Mode mode)
    {
        // Both labels must be assigned; if either one is missing, the title is left unchanged for
        // every mode.
        if(titleLabel != null && textLabel != null)
        {
            switch(mode)
            {
            case Mode.EULA:
                titleLabel.text = Language.Get("ABOUT_USER_LICENCE_AGREEMENT", "Text");
                break;
            case Mode.PrivacyPolicy:
                titleLabel.text = Language.Get("ABOUT_PRIVACY_POLICY", "Text");
                break;
            case Mode.TermsOfService:
                titleLabel.text = Language.Get("ABOUT_TERMS_OF_SERVICE", "Text");
                break;
            }
        }
    }
}
