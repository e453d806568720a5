using UnityEngine;

/// <summary>
/// Glow highlight that tracks its target and hides its pointer for the highlight behaviour while
/// settings or other windows are open.
/// </summary>
public class TutorialHLGodrays : MonoBehaviour
{
	private GameObject toHighlight_;
	private Vector3 lastHighlightPosition_ = Vector3.zero;
	
	public GameObject ToHighlight
	{
		get
		{
			return toHighlight_;
		}
		set
		{
			// Setting a target reads its position at once, so the first frame does not use a stale
			// position.
			toHighlight_ = value;
			
			//check if there is a properly initialized Godray object
			//Note: Workaround to solve some initializing timing, so the godray doesn't look all wonky at first.
			if( toHighlight_ != null )
			{
				UpdateGodrayPosition();
			}
		}
	}
	
	public bool isGUIElement;
	public UITexture OnScreenPointer;
	public eHighlightBehaviour hlBehaviour;
	
	private bool setDirty = false;
	

	/// <summary>
	/// Init this instance.
	/// </summary>
	void Awake()
	{
	}
	
	/// <summary>
	/// do the dirty work
	/// </summary>
	private void UpdateGodrayPosition()
	{	
		if( toHighlight_ != null )
		{
			Vector3 newPosition = toHighlight_.transform.position;
			// z is cleared so changes in depth alone do not count as moves.
			newPosition.z = 0;
			
			// setDirty is set when the pointer should show again; the pointer is shown and the flag
			// cleared on the next move or check.
			if( lastHighlightPosition_ != newPosition || setDirty )
			{
				if( setDirty && OnScreenPointer != null )
				{
					OnScreenPointer.alpha = 1f;
				}
				setDirty = false;
			}
			
			lastHighlightPosition_ = newPosition;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		UpdateGodrayPosition();
		
		if( OnScreenPointer != null )
		{
			if( OnScreenPointer.gameObject != null )
			{
				//These are the modes of state handling
				switch( hlBehaviour )
				{
				case eHighlightBehaviour.DEFAULT:
					if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS )
					{
						if( OnScreenPointer.alpha > 0 )
						{
							OnScreenPointer.alpha = 0;
						}
					}
					else
					{
						// Marks the glow for a refresh when the pointer is hidden but the panel
						// that hid it is closed.
						if( OnScreenPointer.alpha <= 0 )
						{
							setDirty = true;
						}
					}
					break;
				case eHighlightBehaviour.ONLY_IF_NO_WINDOW_VISIBLE:
					if( GUIManager.Instance.AnyInGameWindowVisible && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.MAP)
					{
						if( OnScreenPointer.alpha > 0 )
						{
							OnScreenPointer.alpha = 0;
						}
					}
					else
					{
						if( OnScreenPointer.alpha <= 0 )
						{
							setDirty = true;
						}
					}
					break;
				case eHighlightBehaviour.ONLY_IF_NOT_SELECTED:
					if( ToHighlight != null )
					{
						// As with the arrow, a ShopItem counts only when it also has a
						// BuildMenuCategory.
						if(ToHighlight.GetComponent<ShopItem>() )
						{
							BuildMenuCategory cat = ToHighlight.GetComponent<BuildMenuCategory>();
							if( cat != null )
							{
								if( cat.Selected == true )
								{
									if( OnScreenPointer.alpha > 0 )
									{
										OnScreenPointer.alpha = 0;
									}
								}
								else {
									if( OnScreenPointer.alpha <= 0 )
									{
										setDirty = true;
									}
								}
							}
						}
						else if(ToHighlight.GetComponent<BuildMenuCategory>() )
						{
							BuildMenuCategory cat = ToHighlight.GetComponent<BuildMenuCategory>();
							if( cat != null )
							{
								if( cat.Selected == true )
								{
									if( OnScreenPointer.alpha > 0 )
									{
										OnScreenPointer.alpha = 0;
									}
								}
								else {
									if( OnScreenPointer.alpha <= 0 )
									{
										setDirty = true;
									}
								}
							}
						}
					}
					break;
				}
			}
		}
	}
}
