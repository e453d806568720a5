using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fills the grid with one row per achievement each time the panel is enabled, then scrolls to the
/// first claimable row.
/// </summary>
public class AchievementPanel : MonoBehaviour
{
    public GameObject _achievementItemPrefab;
    public UIGrid _grid;

    public UIScrollView _scrollView;
    
    private float cachedScrollValue = 0;
    private float cachedItemGap = 0;
    private float cachedItemsStartOffset = 0;

    void Start ()
    {
        NGUITools.SetActive( _achievementItemPrefab, false );
    }

    /// <summary>
    /// Gap and start offset are cached before populating because the scroll target is computed from
    /// them.
    /// </summary>
    void OnEnable()
    {
        if (_grid)
        {
            cachedItemGap = _grid.cellWidth;
        }

        if (_scrollView)
        {
            cachedItemsStartOffset = _scrollView.gameObject.transform.localPosition.x;
        }

        PopulatePanelWithAchievements();        
    }

    private void PopulatePanelWithAchievements()
    {
        // make sure the scroll view is at the beginning to garantee that
        // positions are the same for every item
        if (_scrollView)
        {
            _scrollView.ResetPosition();
        }

        // the rows of an earlier showing go first, so each achievement is listed once
        for (int i = _grid.transform.childCount - 1; i >= 0; --i)
        {
            Transform oldRow = _grid.transform.GetChild(i);
            oldRow.parent = null;
            Destroy(oldRow.gameObject);
        }

        // find mission manager and get all achievements
        GameObject spawnedMissionItem;
        List<BaseAchievement> achievements = MissionManager.Instance.Achievements;

        for (int i = 0; i < achievements.Count; ++i)
        {
            BaseAchievement achievement = achievements[i];
            if (achievement == null)
            {
                continue;
            }
            
            spawnedMissionItem = (GameObject)Instantiate(
                _achievementItemPrefab);

            AchievementItem missionItem = spawnedMissionItem.GetComponent<AchievementItem>();
            if (missionItem)
            {
                Transform thisTransform = spawnedMissionItem.transform;
                
                thisTransform.parent = _grid.transform;
                thisTransform.ResetLocal();

                missionItem.Init(achievement);

                // The name is the zero-padded priority, e.g. priority 7 becomes "0007", so
                // name-sorted children follow priority order.
                spawnedMissionItem.name = achievement.GetPriority().ToString( "0000" );
                NGUITools.SetActive(spawnedMissionItem, true);
            }
            else
            {
                Destroy(spawnedMissionItem);
            }
        }
        
        // reposition grid after all items are created
        if (_grid)
        {
            _grid.Reposition();
        }
        
        // return scroll view to initial position according to new grid's positions
        if (_scrollView)
        {
            _scrollView.ResetPosition();
        }

        // after we're done it's time to scroll the view to the first quest that has to be claimed even if it's in another widget
        if (_scrollView && _grid)
        {
            AchievementItem targetMissionItem = null;

            // get list from grid so it's properly sorted
            var list = _grid.GetChildList();
            foreach (var target in list)
            {
                targetMissionItem = target.gameObject.GetComponent<AchievementItem>();
                if (targetMissionItem != null && targetMissionItem.CanClaim())
                {
                    // Scroll offset is one cell before the target row, shifted by the scroll
                    // view's starting x.
                    cachedScrollValue = target.transform.localPosition.x - cachedItemGap + cachedItemsStartOffset;
                    break;
                }
            }
            
            // if there is at least one daily quest which has to be claimed, move the scroll view 
            if (cachedScrollValue > 0)
            {
                Vector3 scrollPosition = new Vector3(cachedScrollValue, 0, 0);
                _scrollView.MoveRelative(-scrollPosition);
            }
        }
    }
}
