/*
 * Drives one tab button by finding its rest sprite, selected sprite and label among its children.
 * It shows either the rest look or the selected look, and the tab's window, to match the selection
 * flag. A click passes the owning tab to the group's Select, which comes back here through
 * UITab.SetSelected.
 */
using UnityEngine;

public class UIButton_Tab : MonoBehaviour 
{
	private Transform mCachedTransform;
	public Transform cachedTransform { get { if(mCachedTransform == null) { mCachedTransform = transform; } return mCachedTransform; } }

	public UITabGroup TabGroup;
	public UITab Tab;
	
	private GameObject buttonRestGO = null;
	private GameObject buttonSelectedGO = null;
	private UILabel buttonLabel;

	/// <summary>
	/// Awake reads this flag, so a SetSelected call made before Awake still decides which children
	/// Awake shows.
	/// </summary>
	private bool mSelected = false;
	
	public GameObject Window;
	
	private void Awake() 
	{
		// Look for Button
		Transform transform = cachedTransform.FindChild("Button");
		if(transform != null)
		{
			if(transform.gameObject != null)
			{
				buttonRestGO = transform.gameObject;
				NGUITools.SetActive(buttonRestGO, !mSelected);
			}
		}
		
		// Look for Button_selected
		Transform selectedBtn = cachedTransform.FindChild("Button_selected");
		if(selectedBtn != null)
		{
			if(selectedBtn.gameObject != null)
			{
				buttonSelectedGO = selectedBtn.gameObject;
				NGUITools.SetActive(buttonSelectedGO, mSelected);
			}
		}
		
		// Look for Button_Label
		Transform labelTrans = cachedTransform.FindChild("Button_Label");
		if(labelTrans != null)
		{
			if(labelTrans.gameObject != null)
			{
				buttonLabel = labelTrans.GetComponent<UILabel>();
			}
		}
		
		// UITab.Init normally assigns Window after this has run, and from then on SetSelected
		// alone toggles it.
		if (Window)
			NGUITools.SetActive(Window, mSelected);
	}
	
	private void OnClick()
	{
		// With no group assigned a click does nothing, because the group decides selection state.
		if (TabGroup) TabGroup.Select(Tab);
	}
	
	public void SetSelected(bool selected)
	{
		mSelected = selected;
		
		// Update sprites
		if (buttonRestGO)
			NGUITools.SetActive(buttonRestGO, !mSelected);
		
		if (buttonSelectedGO)
			NGUITools.SetActive(buttonSelectedGO, mSelected);
		
		if (Window)
			NGUITools.SetActive(Window, mSelected);
	}
	
	public void SetText(string txt)
	{
		// This does nothing until Awake has found a Button_Label child that carries a UILabel.
		if (buttonLabel)
			buttonLabel.text = txt;
	}
}
