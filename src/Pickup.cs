/*
 * Base class for tappable pickups. It rolls a gold amount on Start, routes the release event to
 * Collect, and shows a tap hint only while a stored flag is unset. Its default CollectFX simply
 * destroys the object.
 */
using System;
using UnityEngine;

public class Pickup : TouchableObject
{
    public GameObject tapMeTarget;
    public int m_GoldAmountMin;
    public int m_GoldAmountMax;
    protected int m_GoldAmount;
    protected int m_OtherAmount;

    public string m_CollectSfx;
    public GameObject m_CollectParticleResource;

    protected GameObject m_ItemPrefab;
    public int m_ItemLevel;

    /// <summary>
    /// Subscribed in Awake and removed in OnDestroy, so Collect stays attached for the object's
    /// whole life.
    /// </summary>
    private void Awake()
    {
        AddListener();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (GUIManager.Instance)
        {
            GUIManager.Instance.RemoveTutorialHint(gameObject.GetInstanceID());
        }

        RemoveListener();
    }

    public override void Start()
    {
        base.Start();

        // The integer Random.Range excludes the maximum, so min 10 and max 20 give 10 to 19.
        // ConfigureFromBuildingLevel must run before Start for its values to affect this roll.
        m_GoldAmount = UnityEngine.Random.Range(m_GoldAmountMin, m_GoldAmountMax);

        // The saved key means the hint is shown only by a pickup that starts while the key is
        // unset.
        if (!LocalDB.HasKey("showed_tap_me"))
        {
            GUIManager.Instance.AddTutorialHint(tapMeTarget, TutorialsManager.HintStyle.TAP, 0f);
            LocalDB.SaveString("showed_tap_me", "true");
        }
    }

    private void AddListener()
    {
        onRelease += Collect;
    }

    private void RemoveListener()
    {
        onRelease -= Collect;
    }

    protected virtual void Collect(TouchableObject touchable)
    {
        //override this and use it when you do collect
    }

    public virtual void CollectFX(int val, int crewGold)
    {
        Destroy(gameObject);
    }

    public virtual void ConfigureFromBuildingLevel(BuildingLevel bl)
    {
        m_GoldAmountMin = bl.pickupgoldmin;
        m_GoldAmountMax = bl.pickupgoldmax;
    }
}
