/*
 * Drives one squad's button in the NGUI squad bar: it shows an icon per unit type with a count,
 * copies the squad's health into a fill bar every 0.1 seconds, selects the squad on click, and
 * joins squads into an attack group when one button is dragged onto another. m_UnitMembers maps
 * each type to its icon object and count, and ResizeSoldierButtons shrinks the icons as more types
 * appear. While dragging, the hovered target button is tinted green and goes back to its squad
 * color when the hover changes or the drag ends, and the RTS camera stays frozen until release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SquadButton : UIDragDropItem
{
	public Squad m_Squad;
	public int m_SquadIndex;
	public GameObject _selected;
    public UISprite m_HPBarSprite;
	public UISprite m_Background;
    public UIButton m_ClearAttackGroupButton;

	private GameObject m_Membres;
	private GameObject m_HealthBar_BG;
	private UITable m_Table;
	/// <summary>
	/// Each value holds the icon object and how many units of that type it stands for.
	/// </summary>
	private Dictionary<UnitTypes, UnitInfo> m_UnitMembers = new Dictionary<UnitTypes, UnitInfo>(UnitTypeComparer.Instance);
	/// <summary>
	/// Button currently tinted green as a drop target, kept so its color can be restored.
	/// </summary>
	private SquadButton m_DragDropReplacement;

	protected override void Awake()
	{
		base.Awake();
		
		// The Selected child holds the member table; when it is missing, m_Membres and m_Table
		// stay null.
		var selected = transform.FindChild("Selected");
		m_Membres = selected ? selected.gameObject : null;
		if (m_Membres) 
		{
			m_Table = m_Membres.GetComponentInChildren<UITable>();
		}
	}
	
	protected override void Start()
	{
		base.Start();

        if (m_ClearAttackGroupButton)
        {
            // Drops this squad's attack group, then re-selects the saved selection with this
            // squad's first entry nulled, so the other squads stay selected while this one leaves.
            UIEventListener.Get(m_ClearAttackGroupButton.gameObject).onClick += delegate (GameObject obj)
            {
                if (m_Squad == null)
                {
                    return;
                }

                List<Squad> list;
                SquadManager.Instance.SaveSquadSelection(out list);
                m_Squad.attackGroup = null;
                if (m_ClearAttackGroupButton)
                {
                    NGUITools.SetActive(m_ClearAttackGroupButton.gameObject, false);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    Squad squad = list[i];
                    if (squad == m_Squad)
                    {
                        list[i] = null;
                        break;
                    }
                }

                SquadManager.Instance.SelectSquads(list);

                if (mTable != null)
                {
                    mTable.repositionNow = true;
                }

                if (mGrid != null)
                {
                    mGrid.repositionNow = true;
                }
            };
        }

        // Health visuals start hidden until SquadCreated shows them.
        var healthBar = mTrans.FindChild("Selected/HealthBar_BG");
		m_HealthBar_BG = !healthBar ? null : healthBar.gameObject;
		if (m_HealthBar_BG) 
		{
			NGUITools.SetActive(m_HealthBar_BG, false);
		}
		if (m_HPBarSprite != null) 
		{
			NGUITools.SetActive (m_HPBarSprite.gameObject, false);
		}
		if (null == m_Background) 
		{
			var bg = mTrans.FindChild("Selected/Background");
			m_Background = !bg ? null : bg.GetComponent<UISprite>();
		}

		// The parent grid repositions to make room for this new button.
		if(mTrans.parent)
		{
			UIGrid grid = mTrans.parent.GetComponent<UIGrid>();
			if(grid != null)
			{
				grid.repositionNow = true;
			}
		}
		StartCoroutine(UpdateHealthBar());
	}
	
	void OnDestroy()
	{
		UIGrid grid = transform.parent.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.repositionNow = true;
		}
	}

	//Called when this squad was created and is visible
	public void SquadCreated()
	{
		if (m_HPBarSprite != null) 
		{
			NGUITools.SetActive (m_HPBarSprite.gameObject, true);
		}
		if (m_HealthBar_BG) 
		{
			NGUITools.SetActive(m_HealthBar_BG, true);
		}
	}
		
	/// <summary>
	/// Runs for the button's lifetime, assigning Health straight to fillAmount every 0.1 seconds
	/// while both the sprite and the squad exist.
	/// </summary>
	private IEnumerator UpdateHealthBar()
	{
		while(true)
		{
			if(m_HPBarSprite != null && m_Squad != null)
			{
				m_HPBarSprite.fillAmount = m_Squad.Health;
			}
			
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	public void OnClick()
	{
		SquadManager.Instance.SelectSquad (m_Squad);
	}
	
	//Sets thar background color
	public void SetSquadColor(Color col)
	{
		if (m_Background) 
		{
			m_Background.color = col;
		}
	}

	/// <summary>
	/// A known type only raises its count label, so a third soldier of a type shows x3. A new type
	/// instantiates the SquadMember prefab under Selected/Members, named with 100 minus its rank as
	/// three digits: rank 7 gives 093_ plus the type, so a table sorting by name puts higher ranks
	/// first.
	/// </summary>
	internal void AddSquadMember(UnitTypes type)
	{
		if (m_UnitMembers.ContainsKey(type))
		{
			UnitInfo info = m_UnitMembers[type];

			info.count++;
			UILabel countLabel = info.go.GetComponentInChildren<UILabel>();
			if (countLabel)
			{
				countLabel.text = "x" + info.count;
			}
		}
		else
		{
			Object prefab = Resources.Load("GUI/Buttons/SquadMember");
			if(prefab == null) 
			{
				Debug.LogError("Can't load SquadMember prefab!");
				return;
			}

			GameObject go = Instantiate(prefab) as GameObject;
			if (go) 
			{
				int rank = 100 - UnitManager.Instance.getRankValueForUnit(type);
				go.name = rank.ToString("D3") + "_" + type.ToString();


				Transform membersGo = m_Membres.transform.FindChild("Members");
				go.transform.parent = membersGo;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;

				UILabel countLabel = go.GetComponentInChildren<UILabel>();
				if (countLabel) 
				{
					countLabel.text = "x1";
				}

				UISprite sprite = go.GetComponentInChildren<UISprite>();
				if (sprite) 
				{
					sprite.spriteName = UnitManager.Instance.UnitIconTexture(type);
				}

				UnitInfo info = new UnitInfo();
				info.count = 1;
				info.go = go;

				m_UnitMembers.Add(type, info);

				ResizeSoldierButtons();
			}
			else 
			{
				Debug.LogError("Can't Instantiate SquadMember prefab!");
			}
		}

		if (m_Table != null)
		{
			m_Table.repositionNow = true;
		}
	}

	/// <summary>
	/// Scale depends on the number of distinct types: up to three keep 1, four give 0.85, five give
	/// 0.75, six or more give 0.65. Sprites and labels are invalidated so NGUI redraws them at the
	/// new scale.
	/// </summary>
	private void ResizeSoldierButtons()
	{
		float scale = 1;
		if (m_UnitMembers.Count == 4)
		{
			scale = 0.85f;
		}
		else if (m_UnitMembers.Count == 5)
		{
			scale = 0.75f;
		}
		else if (m_UnitMembers.Count > 5)
		{
			scale = 0.65f;
		}

		foreach(KeyValuePair<UnitTypes, UnitInfo> member in m_UnitMembers)
		{
			UnitInfo info = member.Value;
			if (info == null || info.go == null)
			{
				continue;
			}

			Vector3 newScale = new Vector3(scale, scale, scale);
			info.go.transform.localScale = newScale;
			
			UISprite sprite = info.go.GetComponentInChildren<UISprite>();
			if (sprite) 
			{
				sprite.Invalidate (false);
			}

			UILabel label = info.go.GetComponentInChildren<UILabel>();
			if (label) 
			{
				label.Invalidate(false);
			}
		}
	}

	/// <summary>
	/// Enemy squads' buttons are left unchanged. When a type's count reaches zero its icon is
	/// destroyed and the rest rescaled; otherwise only the label updates, so x3 becomes x2.
	/// </summary>
	internal void RemoveSquadMember(UnitTypes type)
	{
		if (!m_UnitMembers.ContainsKey(type)) 
		{
			return;
		}
		if (m_Squad.IsEnemy)
		{
			return;
		}

		UnitInfo info = m_UnitMembers[type];
		info.count--;
		if (info.count <= 0) 
		{
			Destroy(info.go);
			m_UnitMembers.Remove(type);
			
			ResizeSoldierButtons();

			if (m_Table != null) 
			{
				m_Table.repositionNow = true;
			}
		}
		else
		{
			UILabel countLabel = info.go ? info.go.GetComponentInChildren<UILabel>() : null;
			if (countLabel) {
				countLabel.text = "x" + info.count;
			}
		}
	}

	//Handles drag and drop
	protected override void OnDragDropStart()
	{
		// Freezing the camera keeps the drag from also panning the view; OnDragDropRelease
		// unfreezes it.
		if (RtsCamera.instance)
		{
			RtsCamera.instance.Freeze = true;
		}
		base.OnDragDropStart();
	}

	protected override void OnDragDropMove(Vector2 delta)
	{
		base.OnDragDropMove(delta);

		// Leaving the UI or hovering nothing removes any green highlight.
		if (!UICamera.isOverUI || UICamera.hoveredObject == null) 
		{
			CancelDragDropReplacement ();
			return;
		}

		//Check if hovering over a squad button. If it is, then make it green
		SquadButton replacement = UICamera.hoveredObject.GetComponent<SquadButton>();
		if (!replacement || replacement == this) 
		{
			CancelDragDropReplacement ();
			return;
		}

		// Moving to another button restores the previous one's color before the new one is tinted.
		if (m_DragDropReplacement != replacement) 
		{
			CancelDragDropReplacement ();
		}
		
		m_DragDropReplacement = replacement;

		if (replacement.m_Background) 
		{
			replacement.m_Background.color = Color.green;
		}
	}
	
	//Cancels drag and drop replacement
	private void CancelDragDropReplacement()
	{
		if (m_DragDropReplacement != null && m_DragDropReplacement.m_Background) 
		{
			// The highlighted button returns to its squad's SquadColor.
			m_DragDropReplacement.m_Background.color = m_DragDropReplacement.m_Squad.SquadColor;
		}
		m_DragDropReplacement = null;
	}
		
	protected override void OnDragDropRelease(GameObject surface)
	{
		CancelDragDropReplacement ();

		if (RtsCamera.instance)
		{
			RtsCamera.instance.Freeze = false;
		}
		
		// Dropping on another squad button merges the two: the target's group takes this squad,
		// else this squad's group takes the target, else a new group is created from the target
		// and this squad joins. Example: dragging A onto B when only A has a group adds B to A's
		// group; this squad is then selected.
		if (surface != null) 
		{
			SquadButton button = surface.GetComponent<SquadButton>();
			if (button != null)
			{
				if (button.m_Squad.attackGroup) 
				{
					button.m_Squad.attackGroup.AddSquad (m_Squad);
				}
				else if (m_Squad.attackGroup) 
				{
					m_Squad.attackGroup.AddSquad (button.m_Squad);
				}
				else 
				{
					AttackGroup group = AttackGroup.Create(button.m_Squad);
					group.AddSquad(m_Squad);
				}
				SquadManager.Instance.SelectSquad (m_Squad);
			}
		}

		base.OnDragDropRelease(surface);
	}

	/// <summary>
	/// A reference type, so incrementing count on a dictionary lookup changes the stored entry.
	/// </summary>
	private sealed class UnitInfo
	{
		public GameObject go;
		public int count;
	}
}
