using UnityEngine;

/// <summary>
/// Arrow that tweens toward a target, from a source if one is given, and hides itself for the
/// highlight behaviour while the settings or other windows are open.
/// </summary>
public class TutorialHLArrow : MonoBehaviour 
{
	public bool DestroyOnDisable;
	private GameObject ToHighlight;
	private GameObject ToHighlightSource;
	public UITexture PointerObject;
	public UILabel Label;
	public eHighlightBehaviour hlBehaviour;
	public TweenPosition posTween;

	/// <summary>
	/// sets up the ui highlight (The Big Glow)
	/// </summary>
	/// <param name='target'>
	/// Target to point at.
	/// </param>
	/// <param name='source'>
	/// Optional source the arrow starts from.
	/// </param>
	public void SetHighlight( GameObject target, GameObject source = null ) 
	{
		// The tween positions are worked out again at once, and again in every LateUpdate.
		ToHighlightSource = source;
		ToHighlight = target;
		UpdateState();
	}

	/// <summary>
	/// checks if target is a GUI element
	/// </summary>
	public bool isTargetGUIElement { get {

			return ToHighlight ? (ToHighlight.layer == LayerMask.NameToLayer( "NGUI" )) : false;
		}}
	
	/// <summary>
	/// checks if source is a GUI element
	/// </summary>
	public bool isSourceGUIElement { get {

		return ToHighlightSource ? (ToHighlightSource.layer == LayerMask.NameToLayer( "NGUI" )) : false;
		}}

	/// <summary>
	/// Sets the click amount.
	/// </summary>
	/// <param name='amount'>
	/// Amount.
	/// </param>
	public void SetClickAmount( int amount )
	{
		if( Label != null )
		{
			if( amount > 0 )
			{
				// For example 3 shows "3x"; zero or negative amounts clear the label.
				Label.text = amount.ToString() + "x";
			}
			else
			{
				Label.text = string.Empty;
			}
		}
	}
	
	/// <summary>
	/// cleanup
	/// </summary>
	void OnDisable()
	{
		// With this set the arrow is destroyed as soon as it or a parent is disabled.
		if( DestroyOnDisable )
		{
			Destroy( gameObject );
		}
	}
	
	/// <summary>
	/// make sure the posTween is not in world space
	/// </summary>
	void Start()
	{
		if( posTween )
		{
			posTween.worldSpace = false;
		}
	}
	
	private void UpdateState()
	{	
		if( !posTween )
			return;
			
		Vector3 fromPosition = posTween.from;
		Vector3 toPosition = posTween.to;
			
		Vector3 arrowHead;
		if( ToHighlight != null )
		{
			float posX;
			float posY;

			// UI targets give positions in UI space; world targets are projected onto the screen
			// first, so both ends are compared in the same space.
			UIWidget widget = ToHighlight.GetComponent<UIWidget>();
			if( isTargetGUIElement )
			{
				//the widget.worldCenter has a likelyhood to wander off even if set to path through the mask
				//this means that it only stays in the mask while on the hud
				//we have to prevent that
				//World center is fun like that
				//what we want is stick to the actual position
				if( widget )
				{
					arrowHead = widget.worldCenter;
				}
				else
				{
					arrowHead = ToHighlight.transform.position;
				}
			}
			else {
				arrowHead = ToolKit.GetPositionOnScreen( ToHighlight.transform.position );
			}
			// z is cleared so the arrow stays in the UI plane.
			arrowHead.z = 0;
			
			Vector3 arrowBase;
			if( ToHighlightSource != null )
			{
				UIWidget widgetBase = ToHighlightSource.GetComponent< UIWidget >();
				if( isSourceGUIElement ) 
				{
					//Problem with widget.worldCenter, if the widget has a beggining or ending mask
					//If so we should take it really really seriously
					if( widgetBase )
					{
						
						arrowBase = widgetBase.worldCenter;
					}
					else 
					{
						arrowBase = ToHighlightSource.transform.position;
					}
				}
				else {
					arrowBase = ToolKit.GetPositionOnScreen( ToHighlightSource.transform.position );
				}
				
				//if we have both GUI elements
				if( isTargetGUIElement )
				{
					// With a UI target both ends are stored local to the target, so the tween
					// moves with it.
					fromPosition = ToHighlight.transform.InverseTransformPoint( arrowBase );
					toPosition = ToHighlight.transform.InverseTransformPoint( arrowHead );
				}
				//if at least the source is a gui element we have to convert its position to world space
				else {
					// A UI source with a world target is stored in foreground panel space;
					// a world source is used in screen space like the target.
					if( isSourceGUIElement && GUIManager.Instance.foregroundPanel)
					{
						fromPosition = GUIManager.Instance.foregroundPanel.cachedTransform.InverseTransformPoint( arrowBase );
					}
					else if( !isSourceGUIElement )
					{
						fromPosition = arrowBase;
					}

					toPosition = arrowHead;
				}
				
				// With a source the arrow always points at a fixed 35 degrees.
				Quaternion bestAngle = Quaternion.Euler( 0f, 0f, 35f );
				if( !VectorExtensions.Compare( transform.rotation, bestAngle ) )
				{
					transform.rotation = bestAngle;
				}
				
				if( PointerObject && PointerObject.alpha < 1 )
				{
					PointerObject.alpha = 1;
				}
			}
			//we only have 1 target and we should try to center it on the screen
			else {
				
				Vector3 arrowDirection;
				Quaternion lookRot;
				
				float adjustment;

				float posCompensationX = 0.0f;
				float posCompensationY = 0.0f;
				
				// For example a 1024 by 768 screen gives 1.333.
				float screenRatio = (float)Screen.width / (float)Screen.height;
				
				posX = arrowHead.x;
				posY = arrowHead.y;

				if( !isTargetGUIElement )
				{
					// Only the world target is clamped here; posX and posY were copied before the
					// clamp and are divided by the screen height and width as written.
					arrowHead.x = Mathf.Clamp(arrowHead.x, -1024f ,1024.0f);
					arrowHead.y = Mathf.Clamp(arrowHead.y, -768.0f ,768.0f);

					posX /= Screen.height;
					posY /= Screen.width;
				}
				
				// posCompensationX and posCompensationY measure how far the target lies past the
				// edges: for example posY 1.5 gives 0.5.
				if( posX > screenRatio )
				{
					posCompensationX = posX - screenRatio;
				}
				else if( posX < -screenRatio ) 
				{
					posCompensationX = posX + screenRatio;
				}

				if( posY > 1 )
				{
					posCompensationY = posY - 1;
				}
				else if( posY < -1 ) 
				{
					posCompensationY = posY + 1;
				}

				toPosition = arrowHead;
				if( isTargetGUIElement )
				{
					// Pulls UI targets that lie past the edge back onto the screen, 768 units for
					// each unit past it.
					toPosition.x -= 768 * posCompensationX;
					toPosition.y -= 768 * posCompensationY;
				}

				adjustment = 0;
				arrowDirection = toPosition.NormalizeXY( out adjustment );
				// A zero length gives no direction, so the arrow points straight up.
				if( adjustment == 0 )
				{
					arrowDirection = Vector3.up;
				}
				
				if( isTargetGUIElement )
				{
					fromPosition = ToHighlight.transform.InverseTransformPoint( fromPosition );
					toPosition = ToHighlight.transform.InverseTransformPoint( toPosition );
				}
				
				// The tween starts 200 units behind the target along the direction the arrow
				// points.
				fromPosition = toPosition - (arrowDirection * 200);
				
				lookRot = Quaternion.LookRotation( fromPosition - toPosition, Vector3.forward );
				// Only the z rotation is kept so the arrow turns within the screen plane.
				lookRot.x = 0.0f;
				lookRot.y = 0.0f;
				transform.rotation = lookRot;
				
				if( PointerObject )
				{
					float offScreenScale = Mathf.Abs(posCompensationY) + Mathf.Abs(posCompensationX);
					
					if( offScreenScale > 0.0f )
					{
						// The further off screen, the fainter: offScreenScale 1 gives alpha 0.8,
						// and alpha never drops below 0.5.
						float alpha = 1 - (offScreenScale/5);
						
						if( alpha < 0.5f )
						{
							alpha = 0.5f;
						}
						
						PointerObject.alpha = alpha;
					}
					else if( PointerObject.alpha < 1 )
					{
						PointerObject.alpha = 1;
					}
				}
			}
			
			if( PointerObject )
			{
				//z axis rotation is the rotation of the pointer
				float pointerRotation = this.transform.rotation.eulerAngles.z;
				Vector3 pointerScale;
				
				pointerScale = PointerObject.cachedTransform.localScale;
				// Flips the pointer art for angles of 180 and above so it still faces the right
				// way.
				if( pointerRotation >= 180 )
				{
					pointerScale.x = 1;
				}
				else
				{
					pointerScale.x = -1;
				}
				
				if( !VectorExtensions.Compare(PointerObject.cachedTransform.localScale, pointerScale) )
				{
					PointerObject.cachedTransform.localScale = pointerScale;
				}
			}
		}
		
		if( Label != null )
		{
			// The label keeps no world rotation so its text stays level while the arrow turns.
			if( !VectorExtensions.Compare(Label.cachedTransform.rotation, Quaternion.identity) )
			{
				Label.cachedTransform.rotation = Quaternion.identity;
			}
		}

		//changes the from and to
		if( posTween != null )
		{
			posTween.from = fromPosition;
			posTween.to = toPosition;
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void LateUpdate()
	{
		UpdateState();
		
		if( PointerObject )
		{
			//These are the modes of state handling
			//Quite self explained
			switch( hlBehaviour )
			{
			case eHighlightBehaviour.DEFAULT:
				if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SETTINGS )
				{
					if( PointerObject.alpha > 0 )
					{
						PointerObject.alpha = 0;
					}
				}
				break;
			case eHighlightBehaviour.ONLY_IF_NO_WINDOW_VISIBLE:
				if( GUIManager.Instance.AnyInGameWindowVisible && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.MAP)
				{
					if( PointerObject.alpha > 0 )
					{
						PointerObject.alpha = 0;
					}
				}
				break;
			case eHighlightBehaviour.ONLY_IF_NOT_SELECTED:
				if( ToHighlight != null )
				{
					// A ShopItem is hidden only when it also has a selected BuildMenuCategory.
					if(ToHighlight.GetComponent<ShopItem>() )
					{
						BuildMenuCategory cat = ToHighlight.GetComponent<BuildMenuCategory>();
						if( cat != null )
						{
							if( cat.Selected == true )
							{
								if( PointerObject.alpha > 0 )
								{
									PointerObject.alpha = 0;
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
								if( PointerObject.alpha > 0 )
								{
									PointerObject.alpha = 0;
								}
							}
						}
					}
				}
				break;
			}

			// The pointer and tween are switched back on each frame even when hidden by alpha.
			if( NGUITools.GetActive(PointerObject) == false )
			{
				NGUITools.SetActive( PointerObject.gameObject, true );
			}
			
			if( posTween != null && posTween.enabled == false )
			{
				posTween.enabled = true;
			}
		}
	}
}
