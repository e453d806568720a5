/*
 * Shows a rarity-matched burst and glow effect that tracks a target transform. UpdateParticles
 * stops any earlier run and hides all ten effect objects. For any rarity except NONE, it then
 * starts two coroutines: one switches on the burst and, a frame later, the glow; the other copies
 * the target's local position and rotation every frame. Awake and OnDisable also hide everything,
 * and OnDisable stops the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardParticles : MonoBehaviour
{
    [Header("Particles")]
    public GameObject GlowRare;
    public GameObject GlowEpic;
    public GameObject GlowLegendary;
    public GameObject GlowCommon;
    public GameObject GlowUncommon;
    public GameObject BurstRare;
    public GameObject BurstEpic;
    public GameObject BurstLegendary;
    public GameObject BurstCommon;
    public GameObject BurstUncommon;

    private eCardRarity currentRarity;

    private void Awake()
    {
        HideAllParticles();
    }

    void OnDisable()
    {
        StopAllCoroutines();
        HideAllParticles();
    }

    internal void HideAllParticles()
    {
        // SetActive is called only on objects that are currently active; inactive ones are left
        // untouched.
        if (NGUITools.GetActive(GlowCommon)) NGUITools.SetActive(GlowCommon, false);
        if (NGUITools.GetActive(BurstCommon)) NGUITools.SetActive(BurstCommon, false);

        if (NGUITools.GetActive(GlowEpic)) NGUITools.SetActive(GlowEpic, false);
        if (NGUITools.GetActive(BurstEpic)) NGUITools.SetActive(BurstEpic, false);

        if (NGUITools.GetActive(GlowLegendary)) NGUITools.SetActive(GlowLegendary, false);
        if (NGUITools.GetActive(BurstLegendary)) NGUITools.SetActive(BurstLegendary, false);

        if (NGUITools.GetActive(GlowRare)) NGUITools.SetActive(GlowRare, false);
        if (NGUITools.GetActive(BurstRare)) NGUITools.SetActive(BurstRare, false);

        if (NGUITools.GetActive(GlowUncommon)) NGUITools.SetActive(GlowUncommon, false);
        if (NGUITools.GetActive(BurstUncommon)) NGUITools.SetActive(BurstUncommon, false);
    }

    internal void UpdateParticles(Transform target, eCardRarity rarity)
    {
        if (target == null)
            return;

        StopAllCoroutines();
        HideAllParticles();

        // ShowFade reads the rarity from this field. A later call overwrites it, which is why the
        // earlier coroutines are stopped first.
        currentRarity = rarity;

        if (rarity == eCardRarity.NONE)
            return;

        StartCoroutine(ShowFade());
        StartCoroutine(FollowTarget(target));
    }

    /// <summary>
    /// Copies local values, so the effect lines up only when it shares the target's parent space.
    /// The loop ends when this object is deactivated or the target is destroyed.
    /// </summary>
    IEnumerator FollowTarget(Transform target)
    {
        Transform mine = transform;

        while (gameObject.activeSelf && target != null)
        {
            mine.localPosition = target.localPosition;
            mine.localRotation = target.localRotation;

            yield return null;
        }
    }

    /// <summary>
    /// Rarities without a case here show nothing; NONE never reaches this point because
    /// UpdateParticles returns early for it.
    /// </summary>
    IEnumerator ShowFade()
    {
        switch (currentRarity)
        {
            case eCardRarity.COMMON: NGUITools.SetActive(BurstCommon, true); break;
            case eCardRarity.EPIC: NGUITools.SetActive(BurstEpic, true); break;
            case eCardRarity.LEGENDARY: NGUITools.SetActive(BurstLegendary, true); break;
            case eCardRarity.RARE: NGUITools.SetActive(BurstRare, true); break;
            case eCardRarity.UNCOMMON: NGUITools.SetActive(BurstUncommon, true); break;
        }

        yield return null;

        switch (currentRarity)
        {
            case eCardRarity.COMMON: NGUITools.SetActive(GlowCommon, true); break;
            case eCardRarity.EPIC: NGUITools.SetActive(GlowEpic, true); break;
            case eCardRarity.LEGENDARY: NGUITools.SetActive(GlowLegendary, true); break;
            case eCardRarity.RARE: NGUITools.SetActive(GlowRare, true); break;
            case eCardRarity.UNCOMMON: NGUITools.SetActive(GlowUncommon, true); break;
        }
    }
}
