/*
 * Keeps screen-space indicators pinned over GridBlocker centers. Each one is instantiated from a
 * Resources prefab under the GUI indicator panel. Create wires the blocker and can add a fade-out
 * that destroys the indicator when the fade finishes. Each instance adds itself to a static list
 * in Start and removes itself in OnDestroy, so Count only sees indicators that have started.
 * LateUpdate reprojects the blocker's position every frame.
 */
using UnityEngine;
using System.Collections.Generic;

// ===============================================================================
// 買い取った森を画面上に表示し近づく機能用インジケータクラス
// ===============================================================================
public class ForestIndicator : MonoBehaviour
{
	/// <summary>
	/// Walks the list from the end, destroying each live entry and skipping destroyed ones. The
	/// final Clear empties the list even though Destroy takes effect later.
	/// </summary>
	public static void RemoveAllIndicators()
	{
		for (int i = m_Instances.Count-1; i >= 0; --i)
		{
			ForestIndicator indicator = m_Instances[i];

			if (indicator)
			{
				indicator.Remove();
			}
		}
		m_Instances.Clear();
	}

	public static int Count()
	{
		return m_Instances.Count;
	}

    /// <summary>
    /// Returns null when the prefab fails to load or has no ForestIndicator. When delay is 0 or
    /// less, no fade is added and the indicator stays until it is removed.
    /// </summary>
    public static ForestIndicator Create(GridBlocker gridBlocker, float delay=0.0f,float duration=1.0f)
    {
		if (!m_Prefab)
		{
			m_Prefab = Resources.Load("GUI/Panels/ForestIndicator");
		}

		GameObject gameObject = (m_Prefab) ? Instantiate(m_Prefab) as GameObject : null;
		if(! gameObject)
        {
            return null;
        }

        gameObject.transform.parent        = GUIManager.Instance.indicatorPanel.cachedTransform;
        gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localScale    = Vector3.one;

		ForestIndicator ret = gameObject.GetComponent<ForestIndicator>();
		if (! ret)
		{
			return null; 
		}
		
		ret.m_GridBlocker = gridBlocker;

		// Example: delay 2 and duration 1 keep the indicator opaque for 2 seconds, then fade it
		// linearly to transparent over 1 second regardless of time scale, after which Remove
		// destroys it.
		if(delay > 0.0f)
		{
			// アルファ値でフェードアウト
			TweenAlpha defaultTweenAlpha   = gameObject.AddComponent<TweenAlpha>();
			defaultTweenAlpha.from         = 1.0f;
			defaultTweenAlpha.to           = 0.0f;
			defaultTweenAlpha.delay        = delay;
			defaultTweenAlpha.duration     = duration;
			defaultTweenAlpha.ignoreTimeScale = true;
			defaultTweenAlpha.style        = UITweener.Style.Once;
			defaultTweenAlpha.method       = UITweener.Method.Linear;
			
			defaultTweenAlpha.ResetToBeginning();
			defaultTweenAlpha.enabled      = true;
			defaultTweenAlpha.SetOnFinished(ret.Remove);
		}

		return ret;
    }
    
    public void Remove()
    {
        Destroy(this.gameObject);
    }
    
    /// <summary>
    /// Registration happens here rather than in Create, so an indicator is counted only once Start
    /// has run.
    /// </summary>
    private void Start()
    {
        //自身を登録
        m_Instances.Add(this);

        //キャッシュ
        m_Transform = transform;

        // The scale ping-pongs between 0.85 and 1.25 each second. A random start delay of 0 to 0.5
        // seconds offsets indicators that were created together.
        m_TweenScale = gameObject.AddComponent<TweenScale>();
		m_TweenScale.from = new Vector3(0.85f, 0.85f, 0.85f);
		m_TweenScale.to = new Vector3(1.25f,1.25f,1.25f);
		m_TweenScale.duration = 1.0f;
		m_TweenScale.style = UITweener.Style.PingPong;
		m_TweenScale.method = UITweener.Method.BounceOut;
		m_TweenScale.ResetToBeginning();
		m_TweenScale.enabled = true;
		m_TweenScale.delay = Random.Range(0.0f, 0.5f);
    }

    private void OnDestroy()
    {
        bool result = m_Instances.Remove(this);

        Debug.Assert(result == true);
    }
    
    /// <summary>
    /// Only the projected x and y are used, and depth is forced to 0 on the panel.
    /// </summary>
    private void LateUpdate()
    {
        if(m_GridBlocker)
        {
			Vector3 pos = m_GridBlocker.centerPos;
			Vector3 screenPos = ToolKit.GetPositionOnScreen(pos);

			m_Transform.localPosition = new Vector3(screenPos.x, screenPos.y, 0);
        }
    }
    
    private static List<ForestIndicator>    m_Instances = new List<ForestIndicator>();
	/// <summary>
	/// Loaded once on the first Create and shared by all later calls.
	/// </summary>
	private static Object					m_Prefab = null;

	private GridBlocker						m_GridBlocker = null;
    private Transform     					m_Transform;
	private TweenScale						m_TweenScale;
}
