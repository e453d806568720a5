/*
 * Draws a row of page-indicator dots as children of a UIGrid, one dot per page, with the current
 * page white and the rest black. Start finds the grid and builds the dots. Setting Page repaints
 * them, rebuilding first whenever PageCount no longer matches the number of dots.
 */
using System.Collections.Generic;
using UnityEngine;

public class PebbleBar : MonoBehaviour
{
    public int PageCount = 5;
    
    /// <summary>
    /// Setting it repaints at once; a value outside 0 to PageCount - 1 leaves every dot black.
    /// </summary>
    public int Page
    {
        get
        {
            return mPage;
        }
        set
        {
            mPage = value;
            SetPage();
        }
    }

    private int mPage;
    /// <summary>
    /// The x offset last applied to the grid, kept so each rebuild can undo it.
    /// </summary>
    private float mShift;

    private UIGrid mGrid;
    private List<UISprite> mSprites = new List<UISprite>();

    void Start()
    {
        mGrid = GetComponent<UIGrid>();
        RefreshCells(true);
    }

    /// <summary>
    /// Returns without any change when the atlas or grid is missing, so setting Page before Start
    /// has found the grid draws nothing.
    /// </summary>
    private void RefreshCells(bool refresh)
    {
        UIAtlas atlas = Resources.Load("Atlas/MiscAtlas", typeof(UIAtlas)) as UIAtlas;
        if (atlas == null)
            return;

        int layer = gameObject.layer;
        GameObject go = null;
        if (mGrid == null)
            return;

        go = mGrid.gameObject;

        Vector3 pos = mGrid.transform.localPosition;
        // Centres the row, assuming 24 units per dot; with 5 pages the grid moves left by 60. The
        // previous shift is undone before the new one is applied on every rebuild.
        pos.x += mShift;
        mShift = (PageCount * 24) * 0.5f;
        pos.x -= mShift;
        mGrid.transform.localPosition = pos;

        // Old dots are removed with DestroyImmediate, so they are gone before the grid repositions
        // the new ones.
        for (int i = 0; i < mSprites.Count; i++)
        {
            DestroyImmediate(mSprites[i].gameObject);
        }
        mSprites.Clear();

        for (int i = 0; i < PageCount; i++)
        {
            GameObject cell = new GameObject("LevelBar cell " + i);
            cell.layer = layer;
            cell.transform.parent = go.transform;
            cell.transform.position = Vector3.zero;
            cell.transform.localScale = Vector3.one;

            UISprite levelCell = cell.AddComponent<UISprite>();
            // Each later dot draws one depth above the previous one, starting at 6.
            levelCell.depth = 6 + i;
            levelCell.atlas = atlas;
            levelCell.pivot = UIWidget.Pivot.BottomLeft;
            levelCell.type = UIBasicSprite.Type.Simple;
            mSprites.Add(levelCell);
        }

        mGrid.repositionNow = true;

        if (refresh)
        {
            SetPage();
        }
    }

    private void SetPage()
    {
        // Passes false so that RefreshCells does not call back into SetPage.
        if (mSprites.Count != PageCount)
        {
            RefreshCells(false);
        }

        if (mGrid)
        {
            mGrid.repositionNow = true;
        }

        for (int i = 0; i < mSprites.Count; i++)
        {
            UISprite bgNGUI = mSprites[i];
            if (bgNGUI == null)
                continue;

            bgNGUI.width = 16;
            bgNGUI.height = 16;

            if (i == Page)
            {
                bgNGUI.spriteName = "Page_Circle_White";
            }
            else
            {
                bgNGUI.spriteName = "Page_Circle_Black";
            }
        }
    }
}
