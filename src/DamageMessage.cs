using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Floating number label taken from a static pool; it rises, fades after its lifetime, and goes
/// back to the pool on its own.
/// </summary>
public class DamageMessage : MonoBehaviour {
	public static bool useAdditiveMessages = true;
    static UnityEngine.Object _damageMessagePrefab;
    [System.NonSerialized]
    public Transform cachedTransform;
	[System.NonSerialized]
	public float offsetY;
    private Vector3 _worldPosition = Vector3.zero;
	Transform _followTarget;
	UILabel _number;

	[System.NonSerialized]
	public float speedY = 2f, fadeOutSpeed = .5f, lifeTime = 1f, scale = .75f;
	float currentAlpha = 1f;
	private static Stack<DamageMessage> _pool;
    [System.NonSerialized]
    public int currentAmount = 0;

    public static int initCount = 0;

	/// <summary>
	/// One builder shared by every instance; it is safe only because SetAmount copies it into the
	/// label straight away.
	/// </summary>
	static StringBuilder sharedMessage = new StringBuilder("-", 8);

    /// <summary>
    /// Any existing pool is replaced by a new stack; instances already in it stay in the scene but
    /// are no longer reused.
    /// </summary>
    public static void InitializePool(int initialPoolSize = 4) {
        _pool = new Stack<DamageMessage>(initialPoolSize);
        if (_damageMessagePrefab == null) {
            _damageMessagePrefab = Resources.Load("GUI/Panels/DamageMessage");
        }

        for (int i = 0; i < initialPoolSize; ++i) {
            GameObject damageMessageIndicator = Instantiate(_damageMessagePrefab) as GameObject;
            damageMessageIndicator.name = "DamageMessage pooled";
            DamageMessage damageMessageComponent = damageMessageIndicator.GetComponent<DamageMessage>();
            _pool.Push(damageMessageComponent);
            NGUITools.SetActive(damageMessageIndicator, false);
            initCount++;
        }
    }

	/// <summary>
	/// Returns an instance to the pool; pushing it twice would hand the same object out twice.
	/// </summary>
	public static void Remove(DamageMessage dm) {
		if (!dm) {
			return;
		}
		dm._followTarget = null;
		dm.name = "DamageMessage pooled";
		NGUITools.SetActive(dm.gameObject, false);
		_pool.Push(dm);
	}

	public static DamageMessage Init(int number) {
		if (_pool == null) {
			InitializePool();
		}
        DamageMessage retVal = null;
        if (_pool.Count > 0) {
            retVal = _pool.Pop();
        } else if (_damageMessagePrefab) {
            GameObject damageMessageIndicator = Instantiate(_damageMessagePrefab) as GameObject;
            retVal = damageMessageIndicator.GetComponent<DamageMessage>();
            ++initCount;
        }

        if (!retVal) {
            return null;
        }

        // Activation runs OnEnable, which resets motion and alpha before the amount is set.
        NGUITools.SetActive(retVal.gameObject, true);
        retVal.SetAmount(number);
        return retVal;
	}

	public static DamageMessage Init(Vector3 worldPosition, int number) {
		DamageMessage instance = Init(number);
		if (instance) {
            instance.name = "DamageMessage_" + worldPosition.ToString();
            instance.SetPosition(worldPosition);
		}
		return instance;
	}

	public static DamageMessage Init(Transform followTarget, int number) {
		DamageMessage instance = Init(number);
		if (instance) {
			instance.name = "DamageMessage_" + followTarget.name;
			instance.SetFollowTarget(followTarget);
		}
		return instance;
	}

	/// <summary>
	/// Parented under the indicator panel when one exists, so its localPosition is in that panel's
	/// space.
	/// </summary>
	void Awake() {
		cachedTransform = transform;
		if (GUIManager.Instance) {
            if (GUIManager.Instance.indicatorPanel) {
                cachedTransform.parent = GUIManager.Instance.indicatorPanel.cachedTransform;
            }
		}
		if (!_number) {
			_number = GetComponentInChildren<UILabel>();
		}
	}

    public void OnEnable() {
        cachedTransform.localPosition = Vector3.zero;
        cachedTransform.localScale = Vector3.one;
        offsetY = 0f;
        speedY = 2f;
        fadeOutSpeed = .5f;
        lifeTime = 1f;
        scale = .75f;
        currentAlpha = 1f;
        if (_number) {
            _number.alpha = 1f;
        }
    }

    public void SetAmount(int a) {
        currentAmount = a;
        if (!_number) {
            return;
        }
        sharedMessage.Length = 0;
        // The sign is inverted for display: damage (positive) shows "-", negative amounts
        // (healing) show "+".
        if (a < 0) {
            sharedMessage.Append('+');
        }
        else {
            sharedMessage.Append('-');
        }
        sharedMessage.AppendNumber(Mathf.Abs(a));
        _number.text = sharedMessage.ToString();
    }

	public void SetColor(Color c) {
		if (!_number) {
			return;
		}
		if (!VectorExtensions.Compare(_number.color, c)) {
			_number.color = c;
		}
	}

	public void SetPosition(Vector3 worldPosition) {
		_worldPosition = worldPosition;
		Vector3 pos = ToolKit.GetPositionOnScreen(_worldPosition + Vector3.up * offsetY);
		cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0f);
	}

	public void SetFollowTarget(Transform target) {
		_followTarget = target;
		if (_followTarget) {
			_worldPosition = _followTarget.position;
            Vector3 pos = ToolKit.GetPositionOnScreen(_worldPosition + Vector3.up * offsetY);
            cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0f);
		}
	}

	void LateUpdate() {
		// Unscaled time keeps the number moving while the game is paused or slowed.
		offsetY += Time.unscaledDeltaTime * speedY;
		if (_followTarget) {
			_worldPosition = _followTarget.position;
		}
		Vector3 pos = ToolKit.GetPositionOnScreen(_worldPosition + Vector3.up * offsetY);
		cachedTransform.localPosition = new Vector3(pos.x, pos.y, 0f);

		if (RtsCamera.instance) {
			// Shrinks toward half size as the camera zooms, times the base scale.
			float scale = Mathf.Lerp(1f, 0.5f, RtsCamera.instance.zoomFactor) * this.scale;
			cachedTransform.localScale = new Vector3(scale, scale, scale);
		}

		lifeTime -= Time.unscaledDeltaTime;
		// After the lifetime ends, the fade and the slowing of the rise run at the same rate, e.g.
		// 2 s to fade from alpha 1 at 0.5 per second.
		if (lifeTime <= 0f) {
			currentAlpha = Mathf.Max(0f, currentAlpha - Time.unscaledDeltaTime * fadeOutSpeed);
			speedY = Mathf.Max(0f, speedY - Time.unscaledDeltaTime * fadeOutSpeed);
			if (_number) {
				_number.alpha = currentAlpha;
			}
		}
		if (currentAlpha <= 0f) {
			Remove(this);
		}
	}
}
