/*
 * Fills an about screen with the client version, the player's support id and, in development
 * builds, a CRC list of asset bundles, and opens one of three external web pages when a legal
 * button is clicked. Start attaches the button handlers and fills the labels. OnEnable refills the
 * labels each time the screen is shown and hides the popup window. Each click waits half a second
 * through Invoke before its page opens.
 */
using System;
using System.Text;
using UnityEngine;

public class AboutScreen : MonoBehaviour
{
    public GameObject		EULAButton;
    public GameObject		TOSButton;
    public GameObject		PPButton;
    public AboutPopupWindow 	PopupWindow;
    public UILabel			versionLabel;
    public UILabel			supportIdLabel;
    public UILabel			hashLabel;

    string GetVersionText()
    {
        string returnVersion = NetworkManager.Instance.GetClientVersion();

        // IntPtr.Size is 8 in a 64-bit process, so a client version "1.2.3" is shown as "1.2.3
        // (64bit)"; a 32-bit process shows the plain version.
        if (IntPtr.Size == 8)
        {
            returnVersion += " (64bit)";
        }

        return returnVersion;
    }

    void Start()
    {
        // The three buttons get handlers only when PopupWindow is assigned, even though the
        // handlers open pages rather than the popup.
        if(PopupWindow != null)
        {
            if(EULAButton != null)
            {
                UIEventListener.Get(EULAButton).onClick += EULAButtonClicked;
            }

            if(TOSButton != null)
            {
                UIEventListener.Get(TOSButton).onClick += TOSButtonClicked;
            }

            if(PPButton != null)
            {
                UIEventListener.Get(PPButton).onClick += PPButtonClicked;
            }
        }

        SetLabels();
    }

    public void SetLabels()
    {
        if ((UnityEngine.Object)versionLabel != (UnityEngine.Object)null)
        {
            UILabel uiLabel = versionLabel;
            // The localized VERSION_TEXT template must contain {X}; without it the version text
            // never appears.
            string text = Language.Get("VERSION_TEXT", "Text").Replace("{X}", GetVersionText());
            uiLabel.text = text;
        }
        if ((UnityEngine.Object)supportIdLabel != null)
        {
            supportIdLabel.text = Language.Get("ERROR_ABOUTID", "Errors") + ": " + GameManager.Instance.LocalPlayerData.GetSupportId();
        }
        if ((UnityEngine.Object)hashLabel != null)
        {
            // In development builds each non-null asset bundle becomes one line of its name, "
            // CRC: ", a tab and its crc; other builds deactivate the label's GameObject.
            if (Config.IsDevelopmentBuild() || Config.IsDevelopmentBuild())
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int index = 0, total = BuildScenes.Instance.allAssetBundles.Count; index < total; index++)
                {
                    BuildScenes.AssetBundleData assetBundleData = BuildScenes.Instance.allAssetBundles[index];
                    if (assetBundleData != null)
                    {
                        stringBuilder.Append(assetBundleData.bundleName);
                        stringBuilder.Append(" CRC: \t");
                        stringBuilder.Append(assetBundleData.crc);
                        stringBuilder.AppendLine();
                    }
                }
                hashLabel.text = stringBuilder.ToString();
            }
            else
            {
                NGUITools.SetActive(hashLabel.cachedGameObject, false);
            }
        }
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start on first activation, so the labels are filled twice
        // then; later re-activations refresh them only here.
        SetLabels();

        NGUITools.SetActive(PopupWindow.gameObject, false);
    }
    
    void EULAButtonClicked(GameObject obj)
    {
        // Invoke finds its target by method name, so renaming EULAClicked, TOSClicked or PPClicked
        // silently stops the delayed call.
        Invoke("EULAClicked", 0.5f);
    }
    
    void TOSButtonClicked(GameObject obj)
    {
        Invoke("TOSClicked", 0.5f);
    }
    
    void PPButtonClicked(GameObject obj)
    {
        Invoke("PPClicked", 0.5f);
    }
    
    void EULAClicked()
    {
        string text = "http://studio.example/games/raids-of-glory/rog-eula/";
        Application.OpenURL(text);
    }
    
    void TOSClicked()
    {
        string text = "http://studio.example/games/raids-of-glory/rog-tos/";
        Application.OpenURL(text);
    }
    void PPClicked()
    {
        string text = "http://studio.example/games/raids-of-glory/rog-pacp/";
        Application.OpenURL(text);
    }
}
