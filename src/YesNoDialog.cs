/*
 * Confirmation dialog that needs two taps on Yes: the first squashes the button and swaps its
 * sprite to a confirm graphic, each later tap notifies the GridBlocker and the onYesClicked
 * callback. On big-screen devices it wraps itself in a new parent scaled 1.25 and destroys that
 * parent when it is destroyed. The setters fill title, price, currency icon and button sprite,
 * skipping any missing reference.
 */
using UnityEngine;
using System.Collections;
using System;

public class YesNoDialog : MonoBehaviour
{
	public UILabel m_TitleLabel;
	public UILabel PriceLabel;
	public UISprite ButtonSprite;
	public GameObject YesButton;
	public GameObject m_Target;
    public GridBlocker Blocker;
    public GameObject coinIcon;
    public GameObject skullIcon;

    private bool clickedYes = false;
    private Vector3 oButtonLocalTransform = Vector3.zero;

    public Action<YesNoDialog> onYesClicked;

    void OnDestroy()
    {
        // Close runs first so the blocker highlight is cleared even when the dialog is destroyed
        // directly; then the wrapper made in Start is removed.
        Close();

        if(QualitySetter.Instance)
        {
            if(QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.BIG && transform.parent)
            {
                Destroy(transform.parent.gameObject);
            }
        }
    }
    
    void OnEnable()
    {
        if (YesButton)
        {
            // Adding in OnEnable and removing in OnDisable keeps one handler per enable cycle, so
            // toggling the dialog does not stack callbacks.
            UIEventListener.Get(YesButton).onClick += OnYesSelected;
        }
    }
    
    void OnDisable()
    {
        if (YesButton)
        {
            UIEventListener.Get(YesButton).onClick -= OnYesSelected;
        }
    }

    void Start()
    {
        if(QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.BIG)
        {
            // The new root takes the dialog's old parent and scales it 1.25x, so a 400-unit-wide
            // dialog draws 500 wide.
            GameObject newRoot = new GameObject("YesNoDialog Menu Parent");
            newRoot.transform.parent = transform.parent;

            transform.parent = newRoot.transform;

            newRoot.transform.localScale = Vector3.one * 1.25f;
        }
    }

    /// <summary>
    /// Shows exactly one icon: skulls when true, coins otherwise.
    /// </summary>
    public void SetCurrency(bool useSkulls)
    {
        if (skullIcon)
        {
            NGUITools.SetActive(skullIcon, useSkulls);
        }

        if (coinIcon)
        {
            NGUITools.SetActive(coinIcon, !useSkulls);
        }
    }

	public void SetTitleText (string _title)
	{
		if (m_TitleLabel != null)
		{
			m_TitleLabel.text = _title;
		}
	}

	internal void SetPrice(int _price)
	{
		if (PriceLabel != null)
		{
			PriceLabel.text = _price.ToString();
		}
	}

	internal void SetButtonSprite(string _name)
	{
		if (ButtonSprite)
		{
			ButtonSprite.spriteName = _name;
		}
	}

    internal void Close()
    {
        if (Blocker != null)
        {
            Blocker.Highlight(false);
        }
    }

    void OnYesSelected(GameObject go)
    {
        // clickedYes is never reset here, so after the first tap every tap fires the blocker and
        // callback.
        if (clickedYes)
        {
            if (Blocker != null)
            {
                Blocker.YesClicked();
            }

            if (onYesClicked != null)
            {
                onYesClicked(this);
            }

            return;
        }

        clickedYes = true;

        if(YesButton)
        {
            // Saves the scale so the coroutine can tween back to it.
            oButtonLocalTransform = YesButton.transform.localScale;

            StartCoroutine(ButtonSpriteChangeDelay());
        }
    }
    
    IEnumerator ButtonSpriteChangeDelay()
    {
        // Tweens for 0.1 s to a flattened scale whose y comes from the saved x; a saved scale of
        // (1,1,1) targets (0.1,1,1).
        TweenScale.Begin(YesButton, 0.1f, new Vector3(0.1f, oButtonLocalTransform.x, 1f));

        // Waits out the squash before swapping the sprite, then tweens back to the saved scale.
        yield return new WaitForSeconds(0.1f);

        UISprite _sprite = YesButton.GetComponentInChildren<UISprite>();

        if (_sprite)
            _sprite.spriteName = "radial_confirm_btn";

        TweenScale.Begin(YesButton, 0.1f, oButtonLocalTransform);
    }
}
