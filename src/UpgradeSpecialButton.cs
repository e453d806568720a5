/*
 * A two-click button for a building. The first click shows confirmObj and hides priceObj. The
 * second click restores them and runs DoUpgrade, which hides the current in-game panel and clears
 * BuildingManager's activeBuilding. Init and the first click give UIPlaySound the purchase clip
 * only when it has none. With no building assigned, clicks do nothing.
 */
using UnityEngine;
using System.Collections;

public class UpgradeSpecialButton : MonoBehaviour
{
    private bool _confirming = false;
    public UISprite upgradeButtonImage;
    public GameObject disabledSprite;
    public GameObject priceObj;
    public GameObject confirmObj;
    public Building building;
    public GameObject ClickParticleResource;

    public void Init()
    {
        UIPlaySound playSound = GetComponent<UIPlaySound>();
        if( playSound != null )
        {
            if( playSound.audioClip == null )
            {
                playSound.audioClip = Instantiate( Resources.Load("SFX/decorative_building_purchase") ) as AudioClip;
            }
        }

        if (BuildingManager.Instance == null)
        {
            return;
        }

        if (!BuildingManager.Instance.activeBuilding)
        {
            return;
        }

        if (!building)
            return;
    }

    private void OnClick()
    {
        // This check runs before any confirmation state changes, so a missing building leaves the
        // button as it was.
        if( building == null )
        {
            return;
        }

        if (!_confirming)
        {
            ShowConfirmation();

            UIPlaySound playSound = GetComponent<UIPlaySound>();
            if( playSound != null )
            {
                if( playSound.audioClip == null )
                {
                    playSound.audioClip = Instantiate( Resources.Load("SFX/decorative_building_purchase") ) as AudioClip;
                }
            }
        }
        else
        {
            ResetConfirmation();
            StartCoroutine(DoUpgrade());
        }
    }

    IEnumerator DoUpgrade()
    {
        if(!building)
        {
            // Without a building, the panel is still closed and the active building cleared before
            // the coroutine ends.
            GUIManager.Instance.HideCurrentInGamePanel();
            
            BuildingManager.Instance.activeBuilding = null;
            
            yield break;		
        }
        
        string failureReason = string.Empty;
        if( failureReason.Length > 0 )
        {
            GUIManager.Instance.ShowImportantMessage( failureReason );
        }
        
        GUIManager.Instance.HideCurrentInGamePanel();
        
        BuildingManager.Instance.activeBuilding = null;
    }

    public void ResetConfirmation()
    {
        _confirming = false;
        // Needs confirmObj and priceObj assigned; the two are always shown opposite each other.
        confirmObj.SetActive(_confirming);
        priceObj.SetActive(!_confirming);
    }

    public void ShowConfirmation()
    {
        _confirming = true;
        confirmObj.SetActive(_confirming);
        priceObj.SetActive(!_confirming);
    }
}
