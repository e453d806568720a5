/*
 * Fills the tavern panel with the player's units. It gathers every unit type with a positive count
 * and sorts leaders first. It shows the total against the population cap, then fills each
 * container slot in order. Slots beyond the number of types are emptied by hiding all of their
 * parts.
 */
using UnityEngine;
using System.Collections.Generic;

public class TavernUnits : MonoBehaviour
{
    public UISlider slider;
    public UILabel amount;
    public List<GameObject> containers = new List<GameObject>();
    List<UnitTypes> types = new List<UnitTypes>();
    /// <summary>
    /// Leaders get -1 so they sort before every other type, and the rest follow in enum order.
    /// </summary>
    public static int SortByUnitType(UnitTypes a, UnitTypes b)
    {
      int pValA = (int)a;
      int pValB = (int)b;

      if(LeaderManager.Instance.UnitIsLeader(a))
      pValA = -1;

      if(LeaderManager.Instance.UnitIsLeader(b))
      pValB = -1;

      return pValA - pValB;
    }

    // Use this for initialization
    void Start ()
    {
		UpdateList();
	}

	void UpdateList()
	{
		int count = 0;
		
		foreach (var unit in UnitManager.Instance.mUnitData)
		{
			// Every type adds to the population total, but only types with a positive count get a
			// slot.
			var pCount = (int)unit.Value;
            if (pCount > 0)
              types.Add(unit.Key);
            count += pCount;
		}
        types.Sort(SortByUnitType);

		if (slider != null)
		{
			// With 12 units and a cap of 20, the slider shows 0.6 and the label reads "12/20".
			slider.value = (float)count / (float)BuildingManager.Instance.GetPopulationCap();
		}
		if (amount != null)
		{
			amount.text = count + "/" + BuildingManager.Instance.GetPopulationCap();
		}
		TavernUnitInfo info = null;
		for (int i=0; i<containers.Count; i++)
		{
		  if (containers[i] == null)
		    continue;
		    
		  // Each non-null container must carry a TavernUnitInfo, since its fields are read without
		  // a check.
		  info = containers[i].GetComponent<TavernUnitInfo>();
	      if (i >= types.Count)
	      {
			if (info.BigShadow) 
				NGUITools.SetActive(info.BigShadow.cachedGameObject, false);
			if (info.SmallShadow) 
				NGUITools.SetActive(info.SmallShadow.cachedGameObject, false);
	        if (info.amount)     
				NGUITools.SetActive(info.amount.cachedGameObject, false);
	        if (info.Unit)       
				NGUITools.SetActive(info.Unit.cachedGameObject, false);
	        if (info.info)       
				NGUITools.SetActive(info.info.gameObject, false);
	        if (info.infoText)   
				NGUITools.SetActive(info.infoText.cachedGameObject, false);
	      }
	      else
	      {
	        var currType = types[i];
	        if (info.amount)
			  {
	              info.amount.text = "x" + UnitManager.Instance.GetUnitCountByType(currType);
	          }
	        if (info.Unit)
	          {
	              info.Unit.spriteName = UnitManager.Instance.UnitTavernTexture(currType);
	          }
	        // Cannon and catapult units use the large shadow, and every other type uses the small
	        // one.
	        bool bUsesBigShadow = (currType == UnitTypes.CANNON_UNIT || currType == UnitTypes.CATAPULT_UNIT);
			if (info.BigShadow)	
				NGUITools.SetActive(info.BigShadow.cachedGameObject,	bUsesBigShadow);
			if (info.SmallShadow)
				NGUITools.SetActive(info.SmallShadow.cachedGameObject,	!bUsesBigShadow);
	        if (info.info)       
				NGUITools.SetActive(info.info, true);
	        if (info.infoText)   
	          {
				// The description is looked up under "<TYPE>_INFO" in the "Units" table but stays
				// hidden until the slot's InfoClick shows it.
				info.infoText.text = Language.Get(currType.ToString() + "_INFO", "Units");
				NGUITools.SetActive(info.infoText.cachedGameObject,	false);
	          }
	      }
		}
	}
}
