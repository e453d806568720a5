/*
 * Drives the store panel: it hides the HUD while the panel exists, shows the pearl balance and
 * swaps between the shop view and an info view. Awake subscribes the optional buttons and starts
 * with the info view hidden. OnDestroy removes the same handlers and shows the HUD again.
 */
using UnityEngine;
public class PearlPanel : MonoBehaviour
{
	public UILabel titleLabel;

	public UILabel currencyAmountLabel;

	public GameObject infoButton;

	public GameObject infoOKButton;

	public GameObject shopContainer;

	public GameObject infoContainer;

	private void Awake()
	{
		HUDElement.HideHud(false);
		this.titleLabel.text = Language.Get("PEARLSHOP_TITLE", "Store");
		this.currencyAmountLabel.text = GameManager.Instance.GetPearls().ToString();
		if (this.infoButton)
		{
			UIEventListener.Get(this.infoButton).onClick += new UIEventListener.VoidDelegate(this.OnSelectInfo);
		}
		if (this.infoOKButton)
		{
			UIEventListener.Get(this.infoOKButton).onClick += new UIEventListener.VoidDelegate(this.OnSelectInfoOK);
		}
		if (this.infoContainer)
		{
			NGUITools.SetActive(this.infoContainer, false);
		}
	}

	private void OnDestroy()
	{
		HUDElement.ShowHud();
		if (this.infoButton)
		{
			// A new delegate for the same instance and method compares equal, so this removes the
			// handler added in Awake.
			UIEventListener.Get(this.infoButton).onClick -= new UIEventListener.VoidDelegate(this.OnSelectInfo);
		}
		if (this.infoOKButton)
		{
			UIEventListener.Get(this.infoOKButton).onClick -= new UIEventListener.VoidDelegate(this.OnSelectInfoOK);
		}
	}

	private void OnSelectInfo(GameObject go)
	{
		// Switches only while the shop is showing, so clicks while the info view is open do
		// nothing.
		if (this.shopContainer != null && this.shopContainer.activeSelf)
		{
			NGUITools.SetActive(this.shopContainer, false);
			NGUITools.SetActive(this.infoContainer, true);
		}
	}

	private void OnSelectInfoOK(GameObject go)
	{
		NGUITools.SetActive(this.infoContainer, false);
		NGUITools.SetActive(this.shopContainer, true);
	}

	public void Refresh()
	{
		this.currencyAmountLabel.text = GameManager.Instance.GetPearls().ToString();
		// Rereads the balance and, if a PearlStore exists among the children, asks it to rebuild
		// its items with an empty string argument.
		PearlStore componentInChildren = base.GetComponentInChildren<PearlStore>();
		if (componentInChildren)
		{
			componentInChildren.RefreshItems(string.Empty);
		}
	}
}
