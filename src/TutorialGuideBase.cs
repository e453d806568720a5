using UnityEngine;
using System;

/// <summary>
/// Guide character that shows tutorial text, plays enter and leave animations, and passes a
/// dismissing click on to a highlighted element under the pointer.
/// </summary>
public class TutorialGuideBase : MonoBehaviour
{
	/// <summary>
	/// Gets type.
	/// </summary>
	/// <value>
	/// The type.
	/// </value>
	public virtual eTutorialGuide guideType
	{
		get { return guideType_; }
	}

	public UILabel tutorialTextLbl;
	public UILabel nameLbl;

	private bool mIsDestroying = false;

	public GameObject gradientBackground;
	public GameObject nextArrow;

	private bool startOffScreen = true;

	public string Idle;				// name of the animation to play when this guide is entering the screen and shows idle pose
	public string AnimInInitial;	// name of the animation to play on character when this guide is entering the screen
	public string AnimIn;			// name of the animation to play on character when this guide is entering the screen
	public string AnimOut;			// name of the animation to play on character when this guide is leaving the screen
	public string BubbleIn;			// name of the animation to play on character speech bubble when new text is shown
	public string BubbleOut;		// name of the animation to play on character speech bubble when another text is going to be shown

	private RaycastHit rayToGUIForChildSend = new RaycastHit();
	private Collider guiColliderForChildSend = null;
	private GameObject colliderGameObjectForChildSend = null;

	/// <summary>
	/// what's on this character texture
	/// </summary>
	public UITexture characterTexture;

	/// <summary>
	/// animator
	/// </summary>
	private Animator anim;    
	
	/// <summary>
	/// we can advance once the Idle animation is playing
	/// </summary>
	private bool canAdvance;
	
	/// <summary>
	/// check to see if this instance is ready for advancement to the next guide
	/// if this is false guides will be forced to show up no matter what else is happening
	/// </summary>
	public bool ReadyForAdvancement;
	
	/// <summary>
	/// should this guide just stay around
	/// </summary>
	private bool characterStay;

	/// <summary>
	/// whether the guide stayed on the screen after its previous text
	/// </summary>
	private bool wasStaying;

	/// <summary>
	/// stores first and after time bubble loading state, so we can animate without first, the base in animation
	/// </summary>
	private bool firstLoaded = true;

	/// <summary>
	/// whether the dismissal should report the guide dismissed button to the tutorials manager
	/// </summary>
	private bool sendEventOnClick_ = true;

	/// <summary>
	/// type of character
	/// </summary>
	private eTutorialGuide guideType_;
	
	/// <summary>
	/// stores the guide type
	/// </summary>
	/// <param name='type'>
	/// Type.
	/// </param>
	private void SetGuideType( eTutorialGuide type )
	{
		guideType_ = type;
	}

	/// <summary>
	/// gets and sets the flag indicating this guide should just sit on the screen
	/// </summary>
	/// <value>
	/// <c>true</c> if character stay; otherwise, <c>false</c>.
	/// </value>
	public bool CharacterStay
	{
		get { return characterStay; }
		set { characterStay = value; }
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	protected virtual void Awake()
	{
		// set the guide type
		this.SetGuideType( eTutorialGuide.NONE );
		
		// no incoming texture?  see if we can find one in the base components
		if( characterTexture == null )
		{
			characterTexture = GetComponentInChildren< UITexture >();
		}
		
		// Hud buttons stay hidden while a guide exists; OnDestroy shows them again.
		HUDElement.HideAllHudButtons();
	}
	
	/// <summary>
	/// flips this character
	/// </summary>
	public void Flip()
	{
		// Mirrors the character by negating its x scale, then negates the labels' x scale again so
		// their text still reads the right way round.
		Vector3 scale = transform.localScale;
		scale.x = -scale.x;
		transform.localScale = scale;
	
		if( tutorialTextLbl )
		{
			scale = tutorialTextLbl.cachedTransform.localScale;
			scale.x = -scale.x;
			tutorialTextLbl.cachedTransform.localScale = scale;
		}

		if( nameLbl ) 
		{
			scale = nameLbl.cachedTransform.localScale;
			scale.x = -scale.x;
			nameLbl.cachedTransform.localScale = scale;
		}
	}

	/// <summary>
	/// Shows the hide background.
	/// </summary>
	/// <param name='show'>
	/// Show.
	/// </param>
	public void ShowBackground( bool show )
	{
		if( gradientBackground )
		{
			NGUITools.SetActive( gradientBackground, show );
		}
		
		if( nextArrow )
		{
			NGUITools.SetActive( nextArrow, show );
		}
	}

	/// <summary>
	/// called by public constructors once data is acquired
	/// </summary>
	/// <param name='text'>
	/// Text.
	/// </param>
	/// <param name='stay'>
	/// Whether the character stays on the screen.
	/// </param>
	internal void Setup(string text,bool stay)
	{
		// we just woke up so nothing is truly ready for advancement
		mIsDestroying = false;
		canAdvance = false;
		ReadyForAdvancement = false;
		sendEventOnClick_ = true;

		// An Animator is always present after this, so the later calls on anim do not need the
		// component to exist beforehand.
		anim = gameObject.GetComponent< Animator >() ?? gameObject.AddComponent< Animator >();
		
		// play the enter animation unless the character stayed from an earlier text
		firstLoaded = !( wasStaying && !startOffScreen );
		if( anim )
		{
			// first time loading a character play the enter animation
			if( firstLoaded )
			{
				anim.Play( AnimIn );
				anim.Update( 0f );
			}
			// show the character but without enter animation
			else if( Idle != string.Empty )
			{
				anim.Play( Idle );
				// Idle plays right away here, so clicks are accepted before Update sees the Idle
				// state.
				canAdvance = true;
			}
		}
		
		characterStay = stay;
		// Kept for the next Setup call, which uses it to skip the enter animation.
		wasStaying = characterStay;
		SetText( text );
	}
	
	/// <summary>
	/// things to do/clean up on death
	/// </summary>
	void OnDestroy()
	{
		HUDElement.ShowAllHudButtons();
	}
	
	/// <summary>
	/// fires when the user has clicked on this character and dismissed the guide
	/// </summary>
	protected void OnClick()
	{	
		// Clicks are ignored until the Idle state is reached and during a dismissal.
		if( canAdvance )
		{
			if( mIsDestroying )
			{
				return;
			}
			
			if( this.GetComponent< Collider >() )
			{
				// The guide's own collider is switched off so the raycasts below can hit what lies
				// behind it.
				this.GetComponent< Collider >().enabled = false;
			}
			
			if( GUIManager.Instance && GUIManager.Instance.uiCamera )
			{
				Ray ray;
				int nguiLayer = 1 << LayerMask.NameToLayer("NGUI");
				ray = GUIManager.Instance.uiCamera.ScreenPointToRay(UICamera.lastEventPosition);
				// An NGUI element under the click is checked first; if the tutorial highlights it,
				// it gets an OnClick once the guide is dismissed.
				if( Physics.Raycast(ray, out rayToGUIForChildSend, Mathf.Infinity, nguiLayer) )
				{
					// Store the gameobject.
					if( rayToGUIForChildSend.collider != null && rayToGUIForChildSend.collider.gameObject != null )
					{
						if( GUIManager.Instance.IsHighlightedByTutorial( rayToGUIForChildSend.collider.gameObject.GetInstanceID() ) )
						{
							guiColliderForChildSend = rayToGUIForChildSend.collider;
							DismissClicked(true);
							return;
						}
					}
					
				}
				
				// Next a world object under the click is checked, itself or its first child, and
				// it gets press and release messages after dismissal.
				if( Camera.main != null )
				{
					ray = Camera.main.ScreenPointToRay(UICamera.lastEventPosition);
					if( Physics.Raycast(ray, out rayToGUIForChildSend, Mathf.Infinity) )
					{
						if( rayToGUIForChildSend.collider != null && rayToGUIForChildSend.collider.gameObject != null )
						{
							if( GUIManager.Instance.IsHighlightedByTutorial( rayToGUIForChildSend.collider.gameObject.GetInstanceID() ) )
							{
								colliderGameObjectForChildSend = rayToGUIForChildSend.collider.gameObject;
								DismissClicked(true);
								return;
							}
							else
							{
								if( rayToGUIForChildSend.collider.gameObject.transform != null && rayToGUIForChildSend.collider.gameObject.transform.childCount > 0 && rayToGUIForChildSend.collider.gameObject.transform.GetChild(0).gameObject != null )
								{
									if( GUIManager.Instance.IsHighlightedByTutorial( rayToGUIForChildSend.collider.gameObject.transform.GetChild(0).gameObject.GetInstanceID() ) )
									{
										colliderGameObjectForChildSend = rayToGUIForChildSend.collider.gameObject;
										DismissClicked(true);
										return;
									}
								}
							}
						}
					}
				}
				
			}
			
			// No highlighted target was hit, so the guide is dismissed alone and its collider is
			// switched back on.
			DismissClicked( true );
			if( this.GetComponent< Collider >() )
			{
				this.GetComponent< Collider >().enabled = true;
			}
		}
	}
	
	/// <summary>
	/// if we left anything to process then process it now.  because we're being destroyed we can't
	/// leave ourselves breadcrumbs to pick up later in Update, so we have to hack away in here now
	/// and cross our fingers that it doesn't cause us to mess up
	/// </summary>
	public void CheckForMessages()
	{
		if( guiColliderForChildSend != null )
		{
			guiColliderForChildSend.SendMessage( "OnClick" );
		}
		else if( colliderGameObjectForChildSend != null )
		{
			if( TouchManager.onPress != null )
			{
				TouchManager.Instance.OverrideHitData( rayToGUIForChildSend );
				TouchManager.onPress(colliderGameObjectForChildSend);
			}
			colliderGameObjectForChildSend.SendMessage( "OnPress", SendMessageOptions.DontRequireReceiver );
			
			if( TouchManager.onRelease != null )
			{
				TouchManager.Instance.OverrideHitData( rayToGUIForChildSend );
				TouchManager.onRelease(colliderGameObjectForChildSend);
			}
			colliderGameObjectForChildSend.SendMessage( "OnRelease", SendMessageOptions.DontRequireReceiver );
		}
		guiColliderForChildSend = null;
		colliderGameObjectForChildSend = null;
	}
	
	/// <summary>
	/// update self if nescessary
	/// </summary>
	void Update()
	{
		// Cleared every frame, so it is true only on frames where the leaving or staying states
		// play.
		ReadyForAdvancement = false;

		if( anim != null )
		{	
			AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
			
			if( info.IsName("Idle") )
			{
				canAdvance = true;
			}
			else if( info.IsName("Dismiss") || info.IsName("Stay") || info.IsName("Bubble_Out") )
			{				
				ReadyForAdvancement = true;
				canAdvance = false;
				
				//if is being triggered by a Dismiss call before checking for destroy, so we can activate the targets
				if( mIsDestroying )
				{
					if( sendEventOnClick_ )
					{
						TutorialElementDescriptor element = new TutorialElementDescriptor();
						element.element = eHLElement.GUIDE_DISMISSED_BUTTON;
						if( TutorialsManager.Instance != null )
						{
							TutorialsManager.Instance.TutorialElementClicked(element);	
						}
					}
					CheckForMessages();
					if( !characterStay )
					{
						NGUITools.SetActive( gameObject, false );
						Destroy( gameObject );
					}
					else {
						// A staying guide is not destroyed, so the flag is cleared to let it be
						// dismissed again.
						mIsDestroying = false;
					}
				}
			}
			else
			{
				canAdvance = false;
			}
		}
	}
	
	/// <summary>
	/// hides the character
	/// </summary>
	/// <param name='sendEventOnClick'>
	/// Send event on click.
	/// </param>
	public virtual void DismissClicked( bool sendEventOnClick )
	{
		// Repeated dismissal is ignored until Update or a new Setup clears the flag.
		if( mIsDestroying )
		{
			return;
		}
		
		mIsDestroying = true;
		
		bool playingAnimation = false;
		
		// Kept for Update, which reports the dismissal only after the out animation.
		sendEventOnClick_ = sendEventOnClick;
			
		if( anim != null )
		{
			//if this is a bubble dismiss first
			//so we don't have to overide the animation already playing (Idle in most cases)
			if( !characterStay && AnimOut != null )
			{
				playingAnimation = true;
				anim.Play( AnimOut );
			}
		}
		
		if( !playingAnimation )
		{
			TutorialElementDescriptor element = new TutorialElementDescriptor();
			element.element = eHLElement.GUIDE_DISMISSED_BUTTON;
			if( TutorialsManager.Instance != null )
			{
				TutorialsManager.Instance.TutorialElementClicked(element);	
			}
			
			CheckForMessages();
			// Already reported here, so Update does not report it again.
			sendEventOnClick_ = false;
			if( !characterStay )
			{
				Destroy( gameObject );
			}
			else if( this.GetComponent< Collider >() )
			{
				// A staying guide can be clicked again, also when the click went on to a target.
				this.GetComponent< Collider >().enabled = true;
			}
		}
	}
	
	/// <summary>
	/// sets the text
	/// </summary>
	/// <param name='text'>
	/// Text.
	/// </param>
	public void SetText( string text )
	{
		if( tutorialTextLbl != null )
		{
			tutorialTextLbl.text = text;
			
			// anim is read before the null check, so SetText needs Setup to have run first.
			AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
			
			if( firstLoaded )
			{
				// The bubble animation is skipped while the enter animation plays, so it does not
				// cut that animation short.
				if( !info.IsName(AnimIn) && anim != null && BubbleIn != null )
				{
					anim.Play( BubbleIn ); 
				}
			}

			//stop startOffScreen from triggering alternative opening animation with the next SetText call
			startOffScreen = false;
		}
	}

	/**
	 * Sets the type of this guide.
	 * 
	 * @param type	The type to set to.
	 */
	public void SetType(eTutorialGuide type)
	{
		// already of this type
		if (type == this.guideType)
		{
			return;
		}
		
		this.SetGuideType(type);
		switch (this.guideType)
		{
		// enemies
		case eTutorialGuide.EVIL_PIRATE:
			if (this.nameLbl)
			{
				this.nameLbl.text = Language.Get("TUTORIAL_ENEMY_NAME", "Tutorial");
			}
			if (this.characterTexture)
			{
				this.characterTexture.mainTexture = Resources.Load("UICharacters/evil_scallywag", typeof(Texture)) as Texture;
			}
			break;
		case eTutorialGuide.SCALLYWAG:
			if (this.nameLbl)
			{
				this.nameLbl.text = Language.Get("SCALLYWAG", "Units");
			}
			if (this.characterTexture)
			{
				this.characterTexture.mainTexture = Resources.Load("UICharacters/scallywag", typeof(Texture)) as Texture;
			}
			break;
			
		// all
		case eTutorialGuide.EVENT:
			if (this.nameLbl)
			{
				this.nameLbl.text = "";
			}
			if (this.characterTexture)
			{
				this.characterTexture.mainTexture = Resources.Load("UICharacters/event", typeof(Texture)) as Texture;
			}
			break;
		case eTutorialGuide.NONE:
			if (this.nameLbl)
			{
				this.nameLbl.text = "";
			}
			if (this.characterTexture)
			{
				// NONE hides the character picture; the other types set a texture but do not
				// switch it back on.
				NGUITools.SetActive(this.characterTexture.cachedGameObject, false);
			}
			break;

		// player
		case eTutorialGuide.CREEPY_GUY:
		// CREEPY_GUY and any unlisted type use the default tutorial guide name and texture.
		default:
			if (this.nameLbl)
			{
				this.nameLbl.text = Language.Get("TUTORIAL_GUIDE_NAME", "Tutorial");
			}
			if (this.characterTexture)
			{
				this.characterTexture.mainTexture = Resources.Load("UICharacters/tutorial", typeof(Texture)) as Texture;
			}
			break;
		}
	}
}
