/*
 * Fills a UI grid with buff shop entries when the panel starts. It takes the parent building from
 * the current building panel, then sorts BuffManager's static catalogue in place by category and
 * then priority. It instantiates a header prefab before the first entry of each shop category and
 * one item prefab per entry. Items get a back-reference to this shop and their BuffID, and headers
 * get their category.
 */
using System;
using UnityEngine;

public class BuffShop : MonoBehaviour
{
    public GameObject BuffShopItemObj;
    public GameObject BuffShopHeaderObj;

    private Building parentBuilding;

    /// <summary>
    /// The setter assigns only on change and has no other side effect.
    /// </summary>
    public Building ParentBuilding
    {
        get { return parentBuilding; }
        set
        {
            if (parentBuilding != value)
            {
                parentBuilding = value;
            }
        }
    }

    public GameObject grid;
    public UIGrid uiGrid;

    /// <summary>
    /// Stops without GUIManager or an open in-game window. The parent building is set only when
    /// that window has a BuildingPanel, but the list is built either way.
    /// </summary>
    private void Start()
    {
        if (!GUIManager.Instance)
            return;

        UIPanel currentPanel = GUIManager.Instance.GetCurrentInGameWindow();
        if (currentPanel == null)
            return;

        BuildingPanel buildingPanel = currentPanel.GetComponent<BuildingPanel>();
        if (buildingPanel != null)
        {
            ParentBuilding = buildingPanel.ParentBuilding;
        }

        ConstructBuffList();
    }

    private void ConstructBuffList()
    {
        if (BuffManager.Instance == null || BuffShopItemObj == null)
            return;

        var buffList = BuffManager.Instance._staticBuffList;
        if (buffList != null)
        {
            // Sorting in place also reorders BuffManager's shared list.
            buffList.Sort(OrderBuff);
            int index = 0;

            BuffCategory category = BuffCategory.NONE;

            GameObject newItem = null;
            BuffShopItem buffItem = null;
            BuffShopItemHeader buffItemHeader = null;

            float timeOut = 0;

            // The same index is visited twice on a category change: first to add a header, which
            // does not advance the index, then to add the item. Time.deltaTime does not change
            // within this single call, so timeOut counts passes and the loop is capped at two
            // passes per entry rather than by real time.
            while (index < buffList.Count && timeOut < 2f * buffList.Count)
            {
                timeOut += 1f;

                // Entries outside the three buff shop categories are skipped without creating
                // anything.
                if (buffList[index].buffCategory != BuffCategory.BUFF_SHOP_STRONGHOLD 
                    && buffList[index].buffCategory != BuffCategory.BUFF_SHOP_TACTICS 
                    && buffList[index].buffCategory != BuffCategory.BUFF_SHOP_UNITS)
                {
                    index++;
                    continue;
                }

                // For a sorted list of two STRONGHOLD entries and one TACTICS entry, the passes
                // are: header, item, item, header, item. That is five passes against a cap of six.
                if (category != buffList[index].buffCategory)
                {
                    category = buffList[index].buffCategory;

                    if (BuffShopHeaderObj != null)
                    {
                        newItem = Instantiate(BuffShopHeaderObj) as GameObject;
                    }
                }
                else
                {
                    category = buffList[index].buffCategory;

                    newItem = Instantiate(BuffShopItemObj) as GameObject;
                }

                if (newItem != null)
                {
                    buffItem = newItem.GetComponent<BuffShopItem>();

                    if (buffItem != null)
                    {
                        buffItem.buffShop = this;

                        buffItem.Setup(buffList[index].buffId);
                        // The index advances only when an item component was found; a header pass
                        // leaves it on the same entry.
                        ++index;
                    }
                    else
                    {
                        buffItemHeader = newItem.GetComponent<BuffShopItemHeader>();

                        if (buffItemHeader != null)
                        {
                            buffItemHeader.SetCategory(buffList[index].buffCategory);
                        }
                    }

                    // The new object is parented under the grid with its local position and scale
                    // reset. repositionNow then makes the UIGrid lay its children out again.
                    newItem.transform.parent = grid.transform;

                    newItem.transform.localPosition = Vector3.zero;
                    newItem.transform.localScale = Vector3.one;
                }

                uiGrid.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Orders first by category enum value, then by ascending priority within a category.
    /// </summary>
    private static int OrderBuff(StaticBuff a, StaticBuff b)
    {
        if (a.buffCategory == b.buffCategory)
            return a.buffPriority.CompareTo(b.buffPriority);
        else
            return a.buffCategory.CompareTo(b.buffCategory);
    }
}
