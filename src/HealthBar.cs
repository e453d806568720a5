/*
 * Shows a health fill and a trailing "spring" fill that eases toward it each frame with a damped
 * spring. UpdateBar shows the bar, resets a 5 second auto-hide countdown and sets the main fill to
 * hp over max health, clamped to 0–1. While the bar is shown, Update counts down in unscaled time
 * and drives the spring. HideBar and ShowBar toggle the sprites and the component's enabled flag,
 * so nothing updates while the bar is hidden.
 */
using UnityEngine;

/// <summary>
/// This is a modified 3-part progress bar that has a spring effect.
/// </summary>

public class HealthBar : MonoBehaviour
{
	private Transform m_cachedTransform;
	private GameObject m_cachedGameObject;

	public Transform cachedTransform
	{
		get
		{
			if (m_cachedTransform == null)
				m_cachedTransform = transform;
			return m_cachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (m_cachedGameObject == null)
				m_cachedGameObject = gameObject;
			return m_cachedGameObject;
		}
	}

	public UISprite healthBar;
	public UISprite healthBarSpring;
	public UISprite emptyBar;

	void Awake()
	{
		if (healthBar != null) healthBar.fillAmount = 1.0f;
		if (healthBarSpring != null) healthBarSpring.fillAmount = 1.0f;
		if (healthBarSpring != null) healthBarSpring.fillAmount = 1.0f;
		// The bar starts full and hidden until the first UpdateBar.
		mVelocity = 0.0f;

		HideBar();
	}

	public float SpringConstant = 32f;
	public float SpringDamping = 4f;
	private bool m_Hidden = false;
	/// <summary>
	/// Divisor for the fill fraction, replaced by SetInitialValues.
	/// </summary>
	private float m_OriginalHealth = 100.0f;
	private float m_AutoHideTimer = 5.0f;
	private bool m_bAutoHide = true;
	private float mVelocity = 0f;

	public void SetAutoHide(bool hide)
	{
		m_bAutoHide = hide;

		// if already in mode, it won't got into this mode
		if (hide == false)
			ShowBar();
	}

	void Update()
	{
		if (m_Hidden)
		{
			return;
		}

		if (m_bAutoHide)
		{
			// Unscaled time, so the bar still hides while the game's time scale is changed.
			m_AutoHideTimer -= Time.unscaledDeltaTime;
			if (m_AutoHideTimer <= 0)
			{
				m_AutoHideTimer = 0f;
				HideBar();
			}
		}

		UpdateSpring();
	}

	public void UpdateBar(float hp)
	{
		ShowBar();
		m_AutoHideTimer = 5.0f;

		// Guards the division; with hp 30 and max 120 the fill is 0.25. A max of zero or less
		// leaves the fill unchanged.
		if (m_OriginalHealth > 0.0f)
		{
			float fillValue = hp / m_OriginalHealth;
			if (fillValue > 1.0f)
			{
				fillValue = 1.0f;
			}
			if (fillValue < 0.0f)
			{
				fillValue = 0.0f;
			}

			if (healthBar != null) healthBar.fillAmount = fillValue;
		}
	}

	private void UpdateSpring()
	{
		if (healthBarSpring && healthBar)
		{
			float diff = healthBarSpring.fillAmount - healthBar.fillAmount;
			// Spring acceleration −k·diff − damping·v. With diff 0.5, k 32 and v 0 it is −16; at
			// dt 0.02, v becomes −0.32 and the fill moves −0.0064.
			float velocity = diff * -SpringConstant - mVelocity * SpringDamping;
			mVelocity += velocity * Time.unscaledDeltaTime;
			float amt = mVelocity * Time.unscaledDeltaTime;

			// A step that would overshoot the main fill snaps to it and stops the motion.
			if (Mathf.Abs(amt) > Mathf.Abs(diff))
			{
				mVelocity = 0f;
				healthBarSpring.fillAmount = healthBar.fillAmount;
			}
			else
			{
				healthBarSpring.fillAmount += amt;
			}

			// Once the trailing fill reaches empty, the bar hides within 0.5 s in auto-hide mode,
			// or at once otherwise.
			if (Mathf.Approximately(healthBarSpring.fillAmount, 0.0f))
			{
				if (m_bAutoHide)
					m_AutoHideTimer = Mathf.Min(m_AutoHideTimer, 0.5f);
				else
					HideBar();
			}
		}
	}

	public void ShowBar()
	{
		if (m_Hidden == false) return;

		m_Hidden = false;
		ActiveSprite(healthBar, true);
		ActiveSprite(healthBarSpring, true);
		ActiveSprite(emptyBar, true);

		this.enabled = true;
	}

	private void ActiveSprite(UISprite sprite, bool show)
	{
		if (sprite != null)
		{
			NGUITools.SetActive(sprite.cachedGameObject, show);
			sprite.alpha = (show == true) ? 1.0f : 0.01f;
		}
	}

	public void HideBar()
	{
		if (m_Hidden == true) return;

		m_Hidden = true;
		ActiveSprite(healthBar, false);
		ActiveSprite(healthBarSpring, false);
		ActiveSprite(emptyBar, false);

		// Disabling the component stops Update until ShowBar enables it again.
		this.enabled = false;
	}

	public bool IsHidden()
	{
		return m_Hidden;
	}

	/// <summary>
	/// maxhp becomes the divisor and the fill is set from value before the bar is hidden again.
	/// </summary>
	public void SetInitialValues(float hp, float maxhp, float value)
	{
		m_OriginalHealth = maxhp;
		UpdateBar(value);
		HideBar();
	}

	public void SetColor(Color c)
	{
		if (healthBar)
		{
			healthBar.color = c;
		}
	}
}
