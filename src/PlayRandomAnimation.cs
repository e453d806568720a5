/*
 * Loops random animation clips on this object's Animation component. Initialize keeps only the
 * names that have clips and starts the loop at once. OverrideOneTime queues one chosen clip, stops
 * the loop and restarts it after that clip. The loop runs until the Animation component is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayRandomAnimation : MonoBehaviour
{
    private Animation m_anim;

    /// <summary>
    /// Names checked in Initialize; the loop picks only from these.
    /// </summary>
    private List<string> m_AnimationNames = new List<string>();

    /// <summary>
    /// Cross-fade time in seconds; above zero, clips are queued with a fade and each wait is
    /// shortened by this amount.
    /// </summary>
    public float CrossFade;

    public void Initialize(string[] animations)
    {
        m_anim = gameObject.GetComponent<Animation>();
        if (m_anim != null)
        {
            for (int i = 0; i < animations.Length; i++)
            {
                if (m_anim.GetClip(animations[i]))
                {
                    m_AnimationNames.Add(animations[i]);
                }
                else
                {
                    Debug.LogError("Could not add animation: " + animations[i]);
                }
            }

            StartCoroutine(PlayRoutine(0f));
        }
        else
        {
            Debug.LogError("No Animation Component found!");
        }
    }

    /// <summary>
    /// Overrides one time. The next animation played is the one provided. The queued animation will be the chosen next animation.
    /// </summary>
    public void OverrideOneTime(string animationName)
    {
        if (m_anim == null)
        {
            return;
        }

        if (m_anim.GetClip(animationName) == null)
        {
            return;
        }

        m_anim.CrossFadeQueued(animationName, CrossFade, QueueMode.CompleteOthers);

        StopAllCoroutines();

        // The loop resumes after the override's length minus CrossFade, so a 2 s clip with
        // CrossFade 0.25 waits 1.75 s.
        float delay = m_anim.GetClip(animationName).length - (CrossFade);
        StartCoroutine(PlayRoutine(delay));
    }

    private IEnumerator PlayRoutine(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        int animation = 0;

        while (m_anim != null)
        {
            // A new clip is drawn each time, so the same clip can repeat, and every picked clip is
            // set to 30 frames per second.
            animation = UnityEngine.Random.Range(0, m_AnimationNames.Count);

            m_anim.GetClip(m_AnimationNames[animation]).frameRate = 30f;

            if (CrossFade > 0)
            {
                m_anim.CrossFadeQueued(m_AnimationNames[animation], CrossFade, QueueMode.CompleteOthers);
                // The wait is the clip length minus the fade, clamped at zero so a clip shorter
                // than the fade does not give a negative wait.
                yield return new WaitForSeconds(Mathf.Max(0, m_anim.GetClip(m_AnimationNames[animation]).length - (CrossFade)));
            }
            else
            {
                m_anim.Play(m_AnimationNames[animation]);
                yield return new WaitForSeconds(m_anim.GetClip(m_AnimationNames[animation]).length);
            }
        }
    }
}
