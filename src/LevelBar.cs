/*
 * Draws a horizontal bar of LevelCount sliced sprite cells in a UIGrid, with cells below Level
 * shown as "on". Init builds the grid and the cells, and UpdateLevelBar sizes them and picks the
 * on or off sprite for each. The LevelCount and Level setters redraw the bar only when the value
 * changes. SetOldCount with TintOld tints cells the player already had, and HighlightNextLevel
 * pulses the cell at CurrentLevel until it is switched off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelBar : MonoBehaviour 
{
	private int levelCount = 10;
	private float sinAccum;
	private UILabel label;
	private UIGrid grid;
	/// <summary>
	/// Starts at -1 so that the first assignment of any level runs an update.
	/// </summary>
	private int level = -1;
	public bool TintOld;
	public float Width = 1000f;
	public float Height = 40f;
	private Color tintColor = new Color(14f / 255f, 218f / 255f, 14f / 255f);
	public int LevelCount 
	{ 
		get
		{
			return levelCount;
		}
		set
		{
			if (value != levelCount) 
			{
				levelCount = value;
				UpdateLevelBar();
			}
		}
	}
	private int old = -1;
	/// <summary>
	/// Overwritten by the Level setter; the highlight coroutine reads it to pick the pulsing cell.
	/// </summary>
	public int CurrentLevel; 
	
	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			if(level != value)
			{
				level = value;
				CurrentLevel = level;
				UpdateLevelBar();
			}
		}
	}

	private List<UISprite> sprites = new List<UISprite>();

	void Start()
	{
		Init(true);
	}

	/// <summary>
	/// If the atlas fails to load no cells exist, so UpdateLevelBar's count check calls Init again
	/// on every later update.
	/// </summary>
	void Init(bool updateAfter)
	{
		UIAtlas atlas = Resources.Load("Atlas/GuiAtlasNew", typeof (UIAtlas)) as UIAtlas;
		if(!atlas)
		{
			return;
		}
		
		if(label == null)
		{
			label = GetComponentInChildren<UILabel>();
		}

		// Widths are rounded up to whole units: a Width of 1000 over 10 cells gives 100, and over
		// 7 cells 142.86 becomes 143, making the row slightly wider than Width.
		float cellWidth = (float)Mathf.CeilToInt(Width / LevelCount) ;
		float cellHeight = Height;
		
		GameObject gridObj = null;
		int layer = this.gameObject.layer;

		if(grid == null)
		{
			gridObj = new GameObject("Grid");
			gridObj.layer = layer;
			gridObj.transform.parent = this.transform;
			gridObj.transform.localPosition = Vector3.zero;
			gridObj.transform.localScale = Vector3.one;
			
			grid = gridObj.AddComponent<UIGrid>();
			grid.sorting = UIGrid.Sorting.Alphabetic;
		}
		else
		{
			gridObj = grid.gameObject;
		}

		for(int i = 0; i < sprites.Count; i++)
		{
			// Old cells are destroyed immediately so that only the new cells are under the grid
			// when it repositions.
			DestroyImmediate(sprites[i].gameObject);
		}

		sprites.Clear();

		for(int i = 0; i < LevelCount; i++)
		{
			GameObject gblock = new GameObject("LevelBar cell " + i);
			gblock.layer = layer;
			gblock.transform.parent = gridObj.transform;
			gblock.transform.position = Vector3.zero;
			gblock.transform.localScale = Vector3.one;
			
			UISprite sprite = gblock.AddComponent<UISprite>();
			// Each later cell draws one depth above the one before, starting at 6.
			sprite.depth = 6 + i;
			sprite.atlas = atlas;
			sprite.pivot = UIWidget.Pivot.BottomLeft;
			sprite.type = UIBasicSprite.Type.Sliced;
			
			sprites.Add(sprite);
		}

		grid.arrangement = UIGrid.Arrangement.Horizontal;
		grid.cellWidth = cellWidth;
		grid.cellHeight = cellHeight;
		grid.repositionNow = true;
		
		if(updateAfter)
		{
			UpdateLevelBar();
		}		
	}

	private void UpdateLevelBar()
	{
		// A changed LevelCount rebuilds the cells without recursing back into this method.
		if(sprites.Count != LevelCount)
		{
			Init(false);
		}

		float cellWidth = (float)Mathf.CeilToInt(Width / LevelCount);
		float cellHeight = Height;

		if(grid)
		{
			grid.arrangement = UIGrid.Arrangement.Horizontal;
			grid.cellWidth = cellWidth;
			grid.cellHeight = cellHeight;
			grid.repositionNow = true;
		}

		if(label)
		{
			label.text = Language.Get("CURRENT_BLACKSMITH_LEVEL", "Sheet1") + " " + Level.ToString();
		}
		
		for(int i = 0; i < sprites.Count; i++)
		{
			UISprite sp = sprites[i];
			
			if(sp == null)
			{
				continue;
			}
			
			sp.width = (int)cellWidth;
			sp.height = (int)cellHeight;
			
			// With Level 3 and 10 cells, cells 0 to 2 use left_on, center_on and center_on, and
			// cells 3 to 9 are off, with the last using right_off.
			if(i < Level)
			{
				if(i == 0)
				{
					sp.spriteName = "level_bar_left_on";
				}
				else if(i == LevelCount - 1)
				{
					sp.spriteName = "level_bar_right_on";
				}
				else
				{
					sp.spriteName = "level_bar_center_on";
				}

				// With TintOld, "on" cells below old turn green; other "on" cells keep whatever
				// colour they had, while "off" cells are reset to white.
				if(TintOld)
				{
					if(i < old)
					{
						sp.color = tintColor;
					}
				}
			}
			else
			{			
				if(i == 0)
				{
					sp.spriteName = "level_bar_left_off";
				}
				else if(i == LevelCount - 1)
				{
					sp.spriteName = "level_bar_right_off";
				}
				else
				{
					sp.spriteName = "level_bar_center_off";
				}
				sp.color = Color.white;
			}

		}
	}

	public void SetOldCount(int old)
	{
		this.old = old;
		this.UpdateLevelBar();
	}
	
	private bool highlightNextLevel;
	
	public bool HighlightNextLevel
	{
		get
		{
			return highlightNextLevel;
		}
		set
		{
			highlightNextLevel = value;
			if(highlightNextLevel)
			{
				// Every assignment of true starts another coroutine, each pulsing the same cell.
				StartCoroutine(HighlightAddedLevel());
			}
		}
	}
	
	IEnumerator HighlightAddedLevel()
	{		
		// CurrentLevel is the index of the first "off" cell; when it is past the last cell nothing
		// pulses.
		int placeIndex = CurrentLevel;
		
		if(placeIndex < sprites.Count)
		{
			UISprite sp = sprites[placeIndex];
			
			while(HighlightNextLevel)
			{
				sinAccum += 0.19634954631328582763671875F; //2PI/32 = 0.19634954631328582763671875F
				// The sine maps to 0..1 for the lerp; at 32 steps per cycle and 0.05-second waits,
				// one pulse takes at least 1.6 seconds.
				float v = (Mathf.Sin(sinAccum) + 1.0F) * 0.5F;
				sp.color = Color.Lerp(Color.white, tintColor, v);

				if(placeIndex == 0)
				{
					sp.spriteName = "level_bar_left_on";
				}
				else if(placeIndex == LevelCount - 1)
				{
					sp.spriteName = "level_bar_right_on";
				}
				else
				{
					sp.spriteName = "level_bar_center_on";
				}
				
				yield return new WaitForSeconds(0.05F);
			}
		}
		
		// Once highlighting stops, the cell before CurrentLevel is reset to white and the bar is
		// redrawn to restore its normal sprites.
		placeIndex = CurrentLevel -1;
		if (placeIndex <sprites.Count && placeIndex >=0 )
		{
			UISprite sp = sprites[placeIndex];
			sp.color = Color.white;	
		}
		UpdateLevelBar();
	}
}
