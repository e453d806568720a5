/*
 * Keeps a UI marker over its owner building, 3.5 units above it, by projecting that point to the
 * screen in every LateUpdate, and switches the marker between an arrow child and a plus child.
 */
using UnityEngine;


public class FreeUpgradeIndicator : MonoBehaviour 
{
	public GameObject Arrow;
	public GameObject Plus;

	 
	private Transform m_cachedTransform;
	private Building _ownerBuilding = null;

	public Building OwnerBuilding 
	{
		get {return _ownerBuilding; }
		set {_ownerBuilding = value; }
	}

	// Use this for initialization
	void Start () 
	{
		m_cachedTransform = transform;
	}

	/// <summary>
	/// The arrow and the plus are never shown together; each Show method hides the other.
	/// </summary>
	public void ShowArrow()
	{
		NGUITools.SetActive(Arrow,true);
		NGUITools.SetActive(Plus,false);
	}

	public void ShowPlus()
	{
		NGUITools.SetActive(Arrow,false);
		NGUITools.SetActive(Plus,true);
	}
	
	// LateUpdate is called once per frame
	void LateUpdate () 
	{
		if(OwnerBuilding != null)
		{
			Vector3 pos = ToolKit.GetPositionOnScreen(this.OwnerBuilding.cachedTransform.position + Vector3.up * 3.5f);
			m_cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0);
		}
	}
}
