/*
 * Shows and hides a ground reticle in one of two styles, attack or move, each made of a main
 * object and an arrows object with optional Appear, Idle and Disappear clips. Setting Type
 * deactivates the style not in use and re-reads both styles' Animation components. Show plays the
 * Appear clips and hides the arrows after their clip ends. Hide plays the Disappear clips and
 * deactivates everything once the longest of them has finished. Both styles' renderers share one
 * material, so SetColor tints whichever style is visible.
 */
using UnityEngine;

public class TargetReticle : MonoBehaviour
{
	public enum ReticleType : int
	{
		NONE,
		ATTACK,
		MOVE
	}
	
	private Transform m_CachedTransform;
	public Transform cachedTransform
	{
		get
		{
			if (m_CachedTransform == null)
			{
				m_CachedTransform = transform;
			}
			return m_CachedTransform;
		}
	}
	
	// Member variables
	ReticleType type = ReticleType.NONE;
	
	// Public Variables
	public ReticleType Type
	{
		get
		{ 
			return type; 
		}
		// InitReticle runs only when the value really changes, so assigning the same type does not
		// restart anything.
		set 
		{
			if (type != value)
			{
				type = value;
				InitReticle();
			}
		}
	}
	
	public GameObject ReticleAttack;
	public GameObject ReticleMove;
	
	public Renderer ReticleAttackRenderer;
	public Renderer ReticleMoveRenderer;
	
	[System.NonSerialized]
	public Material ReticleSharedMaterial;
	
	public GameObject ReticleAttackArrows;
	public GameObject ReticleMoveArrows;

	Animation ReticleAttackArrowsAnimation;
	Animation ReticleMoveArrowsAnimation;
		Animation ReticleAttackAnimation;
	Animation ReticleMoveAnimation;

	/// <summary>
	/// The first renderer's material becomes the shared one, and the second renderer is pointed at
	/// it, so one color change covers both.
	/// </summary>
	void Awake() 
	{
		if (ReticleAttackRenderer)
		{
			if (ReticleSharedMaterial == null)
			{
				ReticleSharedMaterial = ReticleAttackRenderer.material;
			}
			ReticleAttackRenderer.material = ReticleSharedMaterial;
		}
		if (ReticleMoveRenderer)
		{
			if (ReticleSharedMaterial == null)
			{
				ReticleSharedMaterial = ReticleMoveRenderer.material;
			}
			ReticleMoveRenderer.material = ReticleSharedMaterial;
		}
	}
	
	void Start() 
	{
		InitReticle();
	}
	
	/// <summary>
	/// When ReticleAttack or ReticleMove is assigned, its arrows object must be assigned too,
	/// because it is used here without a check.
	/// </summary>
	public void InitReticle()
	{
		if (ReticleAttack)
		{
			bool pActive = (type == ReticleType.ATTACK);
			ReticleAttack.SetActive(pActive);
			ReticleAttackArrows.SetActive(pActive);
			ReticleAttackAnimation = ReticleAttack.GetComponent<Animation>();
			ReticleAttackArrowsAnimation = ReticleAttackArrows.GetComponent<Animation>();
		}
		
		if (ReticleMove)
		{
			bool pActive = (type == ReticleType.MOVE);
			ReticleMove.SetActive(pActive);
			ReticleMoveArrows.SetActive(pActive);
			ReticleMoveAnimation = ReticleMove.GetComponent<Animation>();
			ReticleMoveArrowsAnimation = ReticleMoveArrows.GetComponent<Animation>();
		}
	}

	public void SetColor(Color newColor)
	{
		if(ReticleSharedMaterial == null)
		{
			return;
		}
		
		ReticleSharedMaterial.color = newColor;
	}

	/// <summary>
	/// A reticle of type NONE has nothing to show, so this call returns without activating
	/// anything.
	/// </summary>
	public void Show()
	{
		if (type == ReticleType.NONE)
		{
			return;
		}
		
		ShowObjects();
		
		if (ReticleAttackAnimation)
		{
			ReticleAttackAnimation.Stop();
		}
		if (ReticleAttackArrowsAnimation)
		{
			ReticleAttackArrowsAnimation.Stop();
		}
		if (ReticleMoveAnimation)
		{
			ReticleMoveAnimation.Stop();
		}
		if (ReticleMoveArrowsAnimation)
		{
			ReticleMoveArrowsAnimation.Stop();
		}
		Animation mainAnim = null;
		Animation arrowsAnim = null;
		if (type == ReticleType.ATTACK)
		{
			mainAnim = ReticleAttackAnimation;
			arrowsAnim = ReticleAttackArrowsAnimation;
			ShowAttackArrows();
		}
		else if (type == ReticleType.MOVE)
		{
			mainAnim = ReticleMoveAnimation;
			arrowsAnim = ReticleMoveArrowsAnimation;
			ShowMoveArrows();
		}
		if (mainAnim)
		{
			AnimationClip appearClip = mainAnim.GetClip("Appear");
			AnimationClip idleClip = mainAnim.GetClip("Idle");
			if (appearClip)
			{
				mainAnim.Play("Appear", PlayMode.StopAll);
			}
			if (idleClip)
			{
				var pState = mainAnim["Idle"];
				// Starts Idle at a random point in its clip, so reticles shown at the same moment
				// do not move in step.
				pState.time = Random.Range(0.0f, pState.length);
				mainAnim.CrossFadeQueued("Idle", 0.1f);
			}
		}
		if (arrowsAnim)
		{
			AnimationClip clip = arrowsAnim.GetClip("Appear");
			if (clip)
			{
				arrowsAnim.Play("Appear", PlayMode.StopAll);
				// Once the arrows' Appear clip has finished, the arrows are deactivated by name
				// through Invoke.
				if (type == ReticleType.ATTACK)
					Invoke("HideAttackArrows", clip.length);
				else
					Invoke("HideMoveArrows", clip.length);
			}
		}
	}
	
	public void ShowAttackArrows()
	{
		if (ReticleAttackArrows)
		{
			// Cancels a pending timed hide, so arrows shown again are not switched off by an
			// earlier Show.
			CancelInvoke("HideAttackArrows");
			ReticleAttackArrows.SetActive(true);
		}
	}
	
	public void HideAttackArrows()
	{
		if (ReticleAttackArrows)
		{
			ReticleAttackArrows.SetActive(false);
		}
	}
	
	public void ShowMoveArrows()
	{
		if (ReticleMoveArrows)
		{
			CancelInvoke("HideMoveArrows");
			ReticleMoveArrows.SetActive(true);
		}
	}
	
	public void HideMoveArrows()
	{
		if (ReticleMoveArrows)
		{
			ReticleMoveArrows.SetActive(false);
		}
	}
	
	/// <summary>
	/// Disappear plays only on the style whose main object is active; if neither has a Disappear
	/// clip, waitTime stays 0 and HideObjects runs on the next invoke.
	/// </summary>
	public void Hide()
	{
		if (type == ReticleType.NONE)
		{
			HideObjects();
			return;
		}
		
		Animation mainAnim = null;
		Animation arrowsAnim = null;
		if (type == ReticleType.MOVE)
		{
			if (ReticleMove && ReticleMove.activeSelf)
			{
				mainAnim = ReticleMoveAnimation;
				arrowsAnim = ReticleMoveArrowsAnimation;
			}
		}
		else if (type == ReticleType.ATTACK)
		{
			if (ReticleAttack && ReticleAttack.activeSelf)
			{
				mainAnim = ReticleAttackAnimation;
				arrowsAnim = ReticleAttackArrowsAnimation;
			}
		}
		float waitTime = 0.0f;
		if (mainAnim)
		{
			AnimationClip pClip = mainAnim.GetClip("Disappear");
			if (pClip)
			{
				mainAnim.CrossFade("Disappear", 0.1f);
				waitTime = Mathf.Max(waitTime, pClip.length);
			}
		}
		if (arrowsAnim)
		{
			AnimationClip pClip = arrowsAnim.GetClip("Disappear");
			if (pClip)
			{
				arrowsAnim.CrossFade("Disappear", 0.1f);
				waitTime = Mathf.Max(waitTime, pClip.length);
			}
		}
		Invoke("HideObjects", waitTime);
	}
	
	public void ShowObjects()
	{
		// Cancels a HideObjects queued by Hide, so a Show during the fade-out keeps the reticle
		// visible.
		CancelInvoke("HideObjects");
		if (type == ReticleType.MOVE)
		{
			if (ReticleMove)
			{
				ReticleMove.SetActive(true);
			}
			if (ReticleMoveArrows)
			{
				ReticleMoveArrows.SetActive(true);
			}
		}
		else if (type == ReticleType.ATTACK)
		{
			if (ReticleAttack)
			{
				ReticleAttack.SetActive(true);
			}
			if (ReticleAttackArrows)
			{
				ReticleAttackArrows.SetActive(true);
			}
		}
		gameObject.SetActive(true);
	}
	
	public void HideObjects()
	{
		// Detaches the reticle from any parent before deactivating it.
		this.cachedTransform.parent = null;
		if (ReticleMove)
		{
			ReticleMove.SetActive(false);
		}
		if (ReticleAttack)
		{
			ReticleAttack.SetActive(false);
		}
		
		if (ReticleMoveArrows)
		{
			ReticleMoveArrows.SetActive(false);
		}
		if (ReticleAttackArrows)
		{
			ReticleAttackArrows.SetActive(false);
		}
		gameObject.SetActive(false);
	}
}
