using UnityEngine;

/// <summary>
/// A pressable item: the battle consumables (through PlaceableItem), the leader skill button and
/// the gift items. It keeps the amount, the cooldown, the effect range and the selected and enabled
/// look; only one combat item at a time is the ActiveItem.
/// </summary>
public class Item : MonoBehaviour
{
	/// <summary>
	/// The combat item currently waiting for its drop point, or null.
	/// </summary>
	public static Item ActiveItem;

	public UISprite m_Sprite;
	public UISprite m_SelectedSprite;
	public UISprite m_CoolDownSprite;
	public UILabel m_AmountLabel;

	/// <summary>
	/// Effect radius; combat items show it as a tinted plane while they are selected.
	/// </summary>
	public float m_Range;
	public float m_CoolDownTime;
	public Color ReferenceColor = Color.green;
	public string ReadyAnimationName = string.Empty;

	protected int m_Amount;
	protected float m_CoolDown;
	protected bool IsActive;
	protected bool IsCombatItem;
	protected GameObject referencePlane;

	private bool m_IsEnabled = true;
	private bool m_IsSelected;
	private Collider m_Collider;
	private static Material m_ReferenceMaterial;

	protected virtual void Awake()
	{
		m_Collider = GetComponent<Collider>();
		SetAmount(m_Amount);
		SetSelected(false);
	}

	protected virtual void OnEnable()
	{
		// The amount may have changed while the item was hidden.
		SetAmount(m_Amount);
	}

	protected virtual void OnDestroy()
	{
		if (ActiveItem == this)
		{
			ActiveItem = null;
		}
		if (referencePlane)
		{
			Destroy(referencePlane);
			referencePlane = null;
		}
	}

	private void Update()
	{
		if (m_CoolDown > 0f)
		{
			m_CoolDown -= Time.deltaTime;
			if (m_CoolDown < 0f)
			{
				m_CoolDown = 0f;
			}
			if (m_CoolDownSprite)
			{
				m_CoolDownSprite.fillAmount = (m_CoolDownTime > 0f) ? (m_CoolDown / m_CoolDownTime) : 0f;
			}
		}

		// The range can be set on activation, after the item was selected, so a missing plane is
		// shown here; it follows the pointer on the ground while the item waits for its drop point.
		if (m_IsSelected && IsCombatItem && m_Range > 0f && !(referencePlane && referencePlane.activeSelf))
		{
			ShowReferencePlane(true);
		}
		if (referencePlane && referencePlane.activeSelf && TouchManager.Instance != null)
		{
			Vector3 point = TouchManager.Instance.HitPointGround;
			ToolKit.DropToGround(ref point, 100f, 0.025f);
			referencePlane.transform.position = point;
		}
	}

	/// <summary>
	/// NGUI press: a press down selects the item and activates it, unless it is cooling down.
	/// Disabled items still get the press so they can tell the player why nothing happens.
	/// </summary>
	public virtual void OnPress(bool isDown)
	{
		if (!isDown)
		{
			return;
		}
		if (m_CoolDown > 0f)
		{
			return;
		}
		SetSelected(true);
		OnActivate();
	}

	public virtual void OnActivate()
	{
	}

	public virtual void OnDeactivate()
	{
		if (IsActive)
		{
			UnregisterEvents();
		}
	}

	public virtual void UnregisterEvents()
	{
		SetSelected(false);
		if (ActiveItem == this)
		{
			ActiveItem = null;
		}
		IsActive = false;
	}

	/// <summary>
	/// Called after a use: the cooldown starts and the item is deselected.
	/// </summary>
	protected void ItemUsed()
	{
		m_CoolDown = m_CoolDownTime;
		if (m_CoolDownSprite)
		{
			m_CoolDownSprite.fillAmount = (m_CoolDownTime > 0f) ? 1f : 0f;
		}
		SetSelected(false);
	}

	public void SetAmount(int amount)
	{
		m_Amount = amount;
		if (m_AmountLabel)
		{
			m_AmountLabel.text = Mathf.Max(0, amount).ToString();
		}
	}

	/// <summary>
	/// A disabled item is drawn grey. With disableInput its collider follows the state too, so
	/// presses stop reaching it.
	/// </summary>
	public void SetEnabled(bool isEnabled, bool disableInput = true)
	{
		m_IsEnabled = isEnabled;
		if (m_Sprite)
		{
			m_Sprite.color = isEnabled ? Color.white : Color.grey;
		}
		if (disableInput && m_Collider)
		{
			m_Collider.enabled = isEnabled;
		}
		if (!isEnabled)
		{
			SetSelected(false);
		}
	}

	public void SetSelected(bool isSelected)
	{
		m_IsSelected = isSelected && m_IsEnabled;
		if (m_SelectedSprite)
		{
			m_SelectedSprite.enabled = m_IsSelected;
		}
		ShowReferencePlane(m_IsSelected && IsCombatItem && m_Range > 0f);
	}

	/// <summary>
	/// Touch devices have no pointer hovering over the ground, so they get no plane; PlaceableItem
	/// then takes the touch point instead.
	/// </summary>
	private void ShowReferencePlane(bool show)
	{
		if (!show || Input.touchSupported)
		{
			if (referencePlane)
			{
				referencePlane.SetActive(false);
			}
			return;
		}

		if (referencePlane == null)
		{
			GameObject planeResource = Resources.Load("Misc/Plane_Rigged") as GameObject;
			if (planeResource == null)
			{
				return;
			}
			referencePlane = Instantiate(planeResource) as GameObject;
			if (referencePlane == null)
			{
				return;
			}
			referencePlane.name = "Item Range";
			referencePlane.transform.eulerAngles = Vector3.right * 90f;
			if (m_ReferenceMaterial == null)
			{
				Material mat = Resources.Load("Materials/Tower_Range", typeof(Material)) as Material;
				if (mat)
				{
					m_ReferenceMaterial = (Material)Instantiate(mat);
				}
			}
			SkinnedMeshRenderer planeRenderer = referencePlane.GetComponentInChildren<SkinnedMeshRenderer>();
			if (planeRenderer && m_ReferenceMaterial)
			{
				planeRenderer.sharedMaterial = m_ReferenceMaterial;
			}
		}

		if (m_ReferenceMaterial)
		{
			m_ReferenceMaterial.SetColor("_TintColor", ReferenceColor);
		}
		// The plane is scaled by the diameter of the effect.
		referencePlane.transform.localScale = Vector3.one * m_Range * 2f;
		referencePlane.SetActive(true);
	}
}
