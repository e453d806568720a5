/*
 * Ad button that removes itself when the game manager turns the bonus ad off, plays its tween,
 * shows both reward amounts and starts the reward video on click.
 */
using UnityEngine;

public class WatchAdButton : MonoBehaviour
{
    public GameObject m_CollectParticleResource;
    public Transform particleTarget;
    public UILabel pearlRewardLabel, skullRewardLabel;
    public TweenScale tweener;

    private void Start()
    {
        // With no GameManager instance the button stays; only an instance with the flag off
        // destroys it.
        if (GameManager.Instance && !GameManager.Instance.displayEmporiumBonusAd)
        {
            // Destroy only takes effect at the end of the frame, so the return keeps the label
            // setup from running.
            Destroy(this.gameObject);
            return;
        }

        if (tweener)
        {
            tweener.PlayForward();
        }

        int pearlReward = Adverts.GetPlacementInfo("Emporium").Amount;
        if (pearlRewardLabel != null)
        {
            // Rewards show with a leading plus, e.g. 5 becomes "+5".
            pearlRewardLabel.text = "+" + pearlReward; 
        }
        if (skullRewardLabel != null)
        {
            skullRewardLabel.text = "+" + AdController.SkullReward;
        }
    }

    void OnClick()
    {
        Adverts.ShowRewardVideo("Emporium");
    }
}
