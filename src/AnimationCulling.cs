/*
 * Keeps registered Animation components enabled only for the few nearest the centre of the main
 * camera's view. Every 0.1 s a coroutine measures each target's viewport distance from the centre,
 * sorts the list, enables the first m_clearingInterval targets that are on screen and disables the
 * rest. Add and Remove go through Push and Pop, which share the m_locking flag with that loop.
 * None of them yields while holding the flag, so the waits end at once and the list changes during
 * the call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AnimationCulling : MonoBehaviour
{
    private static AnimationCulling m_shared = null;
    private List<Target> m_targets = new List<Target>(16);

    public static AnimationCulling sharedInstance
    {
        get
        {
            // AddComponent runs Awake, which also stores the new component in m_shared.
            if (m_shared == null)
            {
                GameObject go = new GameObject("AnimationCulling");
                m_shared = go.AddComponent<AnimationCulling>();
            }

            return m_shared;
        }
    }

    private void Start()
    {
        // At most four animations stay enabled. The same value decides when sorting is needed.
        m_clearingInterval = 4;
        StartCoroutine(ClearingMechanism());   
    }

    private void Awake()
    {
        m_shared = this;
    }

    public void Add(Animation targetAnimation)
    {
        Target target = new Target();

        target.target = targetAnimation;
        target.origin = targetAnimation.transform;
        target.distance = Mathf.Infinity;
        StartCoroutine(Push(target));
    }

    public void Remove(Animation targetAnimation)
    {
        // If an Animation was added more than once, only its first entry is removed.
        Target target = m_targets.Find(f => f.target == targetAnimation);

        if (target != null)
        {
            StartCoroutine(Pop(target));
        }
    }

    private bool m_locking = false;
    private IEnumerator Push(Target target)
    {
        float interval = 0.01f;
        WaitForSeconds wait = new WaitForSeconds(interval);

        while (m_locking)
        {
            yield return wait;
        }

        m_locking = true;
        m_targets.Add(target);
        m_locking = false;
    }

    private IEnumerator Pop(Target target)
    {
        float interval = 0.01f;
        WaitForSeconds wait = new WaitForSeconds(interval);

        while (m_locking)
        {
            yield return wait;
        }

        m_locking = true;
        if (!m_targets.Remove(target)) { /* NOTHING */ }
        m_locking = false;
    }

    private int m_clearingInterval = -1;
    private IEnumerator ClearingMechanism()
    {
        float interval = 0.1f;
        WaitForSeconds wait = new WaitForSeconds(interval);

        Vector3 result = Vector3.zero;
        Vector3 original = new Vector3(0.5f, 0.5f, 0.0f);

        Vector3 targetPosition;
        float distance;

        while (true)
        {
            if (!m_locking)
            {
                m_locking = true;

                #region ComputeDistance
                for (int i = 0; i < m_targets.Count; i++)
                {
                    // Entries whose Animation was destroyed are dropped, and --i revisits the
                    // index that the next entry moved into.
                    if (m_targets[i] == null ||
                        m_targets[i].target == null)
                    {
                        m_targets.RemoveAt(i);
                        --i;
                        continue;
                    }

                    targetPosition = m_targets[i].origin.position;
                    if (UnityEngine.Camera.main != null)
                    {
                        result = UnityEngine.Camera.main.WorldToViewportPoint(targetPosition);
                    }
                    else
                    {
                        // Without a main camera every point counts as off screen, so every target
                        // is disabled.
                        result = new Vector3(-1.0f, -1.0f, -1.0f);
                    }

                    // Viewport x and y lie in 0..1 only inside the view. For example, x = 1.2 is
                    // past the right edge and gets infinite distance.
                    if (result.x > 1.0f ||
                        result.x < 0.0f ||
                        result.y < 0.0f ||
                        result.y > 1.0f)
                    {
                        distance = Mathf.Infinity;
                    }
                    else
                    {
                        // Depth is zeroed so only the offset from the view centre (0.5, 0.5) is
                        // measured.
                        result.z = 0.0f;
                        distance = ToolKit.Distance2D(original, result);
                    }

                    m_targets[i].distance = distance;
                }
                #endregion

                #region Sorting
                // With four or fewer targets every index passes the i < 4 test, so order does not
                // matter and sorting is skipped.
                if (m_targets.Count > m_clearingInterval)
                {
                    m_targets.Sort((lhs, rhs) => lhs.distance.CompareTo(rhs.distance));
                }
                #endregion

                #region Culling
                int enabledCount = 0;
                for (int i = 0; i < m_targets.Count; i++)
                {
                    // After the ascending sort the first four are the nearest. An infinite
                    // distance stays disabled even among them.
                    if (i < m_clearingInterval &&
                        m_targets[i].distance < Mathf.Infinity)
                    {
                        m_targets[i].target.enabled = true;
                        enabledCount++;
                    }
                    else
                    {
                        m_targets[i].target.enabled = false;
                    }
                }
                #endregion

                m_locking = false;
            }

            yield return wait;
        }
    }

    /// <summary>
    /// One registered animation, the transform used for its position, and its last measured
    /// distance.
    /// </summary>
    private class Target
    {
        public float distance;
        public Animation target;
        public Transform origin;
    }
}
