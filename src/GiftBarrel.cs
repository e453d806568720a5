/*
 * Runs a buried gift chest that another player leaves on a building. Start finds the parent
 * Building and reads the gift from its data, but only on PLAYER_STRONGHOLD levels. On other levels
 * it plays the bury effect and then shows only the hidden mark. On the owner's island,
 * BeginCollect reveals the chest and opens the receive-gift dialog after one second. RemoveBarrel
 * later destroys the whole building. HideBarrel puts the chest back under its mark. Hiding always
 * moves ChestRoot far off screen rather than deactivating it.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GiftBarrel : TouchableObject
{
    /// <summary>
    /// The ObscuredInt amounts convert implicitly to int in the getters below. They are set only in
    /// Start's island branch, so on any other level they stay zero.
    /// </summary>
    private ObscuredInt _goldAmount;
    private ObscuredInt _rumAmount;
    private ObscuredInt _skullAmount;

    /// <summary>
    /// Set once in Start. BeginCollect, Collect, CollectPopUp and RemoveBarrel all branch on it.
    /// </summary>
    private bool _isIsland;
    private string _message = string.Empty;

    public int GoldAmount
    {
        get { return _goldAmount; }
    }

    public int RumAmount
    {
        get { return _rumAmount; }
    }

    public int SkullAmount
    {
        get { return _skullAmount; }
    }

    /// <summary>
    /// Fraction of total storage used as the gift when the server amount is zero. The default 0.01
    /// means 1%.
    /// </summary>
    public float m_GoldAmountPercentFromMax = 0.01f;
    public float m_RumAmountPercentFromMax = 0.01f;

    //Particle wich appear on collect
    public GameObject m_CollectParticleResource;

    //Animator component for this barrel
    public Animation ChestAnimatorComponent;
    public GameObject ChestRoot;
    public Renderer HiddenMarkRenderer;
    public GameObject BuryParticleEffect;

    //Sound which play on barrel hit
    public string m_CollectSfx = "SFX/pick_up_money";

    /// <summary>
    /// Assigned in Start from the nearest parent Building, and read by PlayerName, PlayerId,
    /// Collect and RemoveBarrel.
    /// </summary>
    public Building m_Building;

    public string Message { get { return _message; } }
    //Return name of player who leave this barrel
    public string PlayerName { get { return m_Building ? m_Building.Data.messageAuthorName : string.Empty; } }
    //Return id of player who leave this barrel
    public string PlayerId { get { return m_Building ? m_Building.Data.messageAuthor : string.Empty; } }

    void Awake()
    {
    }

    public override void Start()
    {
        // Without an Animation component the chest is parked at -10000 on every axis, so it stays
        // hidden from the first frame.
        if (ChestAnimatorComponent == null)
        {
            //move invisible if animation component not exists
            if (ChestRoot != null) ChestRoot.transform.localPosition = Vector3.one * -10000f;
        }
        else
        {
            if (ChestAnimatorComponent.GetClip("Build")) ChestAnimatorComponent.Play("Build");
        }
        // Start dereferences this at once, so the barrel must sit under a Building. The
        // back-reference is set only when the exact type is BuildingGiftBarrel, not a subclass.
        m_Building = NGUITools.FindInParents<Building>(gameObject);
        if (typeof(BuildingGiftBarrel) == m_Building.GetType())
        {
            (m_Building as BuildingGiftBarrel).m_GiftBarrel = this;
        }
        // Centres the barrel on its parent.
        transform.localPosition = Vector3.zero;
        //check if is island
        _isIsland = GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;
        if (_isIsland)
        {
            if (ChestRoot != null) ChestRoot.transform.localPosition = Vector3.one * -10000f;
            //get values from server
            _goldAmount = m_Building.Data.giftGoldAmount != 0 ? m_Building.Data.giftGoldAmount : (int)(m_GoldAmountPercentFromMax * BuildingManager.Instance.GoldStorageSpace);
            _rumAmount = m_Building.Data.giftRumAmount != 0 ? m_Building.Data.giftRumAmount : (int)(m_RumAmountPercentFromMax * BuildingManager.Instance.RumStorageSpace);

            // Skulls and the message have no fallback and come straight from the building data.
            _skullAmount = m_Building.Data.giftSkullsAmount;
            _message = m_Building.Data.messageText;
        }
        else
        {
            // In the visiting branch the mark stays off while the chest is buried, and
            // ShowHiddenMark turns it back on.
            if (HiddenMarkRenderer) HiddenMarkRenderer.enabled = false;

            if (AudioManager.sharedInstance) AudioManager.sharedInstance.playSfx("SFX/treasure_chest_bury", SoundInterruptType.DontInterrupt);
            // The effect spawns one unit above the barrel and is destroyed two seconds later.
            if (BuryParticleEffect)
                Destroy(Instantiate(BuryParticleEffect, transform.position + Vector3.up, Quaternion.identity) as GameObject, 2f);

            // Without a "Build" clip the mark appears at once. Otherwise the mark appears only once the
            // bury animation has finished.
            Invoke("ShowHiddenMark", ChestAnimatorComponent != null && ChestAnimatorComponent.GetClip("Build") != null ? ChestAnimatorComponent["Build"].length : 0f);
        }
        base.Start();
    }

    /// <summary>
    /// Entry point for revealing the gift. It does nothing off the island, and the dialog opens
    /// only through the CollectPopUp call scheduled below.
    /// </summary>
    public void BeginCollect()
    {
        //if is visiting
        if (!_isIsland)
            return;

        if (AudioManager.sharedInstance) AudioManager.sharedInstance.playSfx("SFX/treasure_chest_reveal", SoundInterruptType.DontInterrupt);

        //show chest model container
        if (ChestRoot != null) ChestRoot.transform.localPosition = Vector3.zero;

        //hide hiden mark
        if (HiddenMarkRenderer) HiddenMarkRenderer.enabled = false;

        //Play animation
        if (ChestAnimatorComponent != null && ChestAnimatorComponent.GetClip("Revealed") != null)
        {
            ChestAnimatorComponent.Play("Revealed");
        }

        //show collect popup after small delay
        Invoke("CollectPopUp", 1);
    }

    /// <summary>
    /// Shared by the bury delay in Start and by HideBarrel. It leaves the barrel in its buried look
    /// with the mark on and the chest off screen.
    /// </summary>
    private void ShowHiddenMark()
    {
        //set hidden mark visible again
        if (HiddenMarkRenderer) HiddenMarkRenderer.enabled = true;

        //and hide chest
        if (ChestRoot != null) ChestRoot.transform.localPosition = Vector3.one * -10000f;
    }

    //Collect barrel
    private void Collect()
    {
        //if is visiting
        if (!_isIsland)
            return;
        //play sound
        if (AudioManager.sharedInstance) AudioManager.sharedInstance.playSfx(m_CollectSfx, SoundInterruptType.DontInterrupt);

        //create fx
        if (m_CollectParticleResource)
        {
            GameObject go = Instantiate(m_CollectParticleResource, transform.position + Vector3.up, Quaternion.identity) as GameObject;
            Destroy(go, 2f);
        }

        //add resources of player
        if (GUIManager.Instance != null)
        {
            // Every block below runs only while a GUIManager exists, but RemoveBarrel at the end
            // runs either way.
            EventManager.Instance.AddEvent(PirateEventCreator.TreasureTapped());
            string message = string.Empty;
            if (m_Building)
            {
                message = Language.Get("TREASURE_CHEST_MESSAGE").Replace("{X}", m_Building.Data.messageAuthorName);
            }
            CollectMessage cm = null;
            Vector3 offset = Vector3.zero;
            //Add gold
            if (_goldAmount > 0)
            {
                // When gold storage is full, nothing is added and a message showing 0 appears
                // instead.
                if (!BuildingManager.Instance.AreGoldStoragesFull())
                {
                    GameManager.Instance.AddGold(_goldAmount, false);
                    if (MissionManager.Instance) MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, _goldAmount);
                    cm = GUIManager.Instance.ShowCollectMessage3D(_goldAmount, "coin_icon", cachedTransform.position, Color.white, message);
                }
                else
                {
                    cm = GUIManager.Instance.ShowCollectMessage3D(0, "coin_icon", cachedTransform.position, Color.white, message);
                }
                if (cm)
                {
                    cm.SetOffset(offset);
                    // Each shown message moves the next one 60 lower. Example: with gold, rum and
                    // skulls all positive, they sit at y 0, -60 and -120.
                    offset.y -= 60;
                }
                // Only the first message shown carries the author text. With gold 0 and rum 10,
                // the rum message gets it.
                message = string.Empty;
            }

            //Add rum
            if (_rumAmount > 0)
            {
                if (!BuildingManager.Instance.AreRumStoragesFull())
                {
                    GameManager.Instance.AddRum(_rumAmount, false);
                    if (MissionManager.Instance) MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, _rumAmount);
                    cm = GUIManager.Instance.ShowCollectMessage3D(_rumAmount, "radial_rum_icon", cachedTransform.position, Color.white, message);
                }
                else
                {
                    cm = GUIManager.Instance.ShowCollectMessage3D(0, "radial_rum_icon", cachedTransform.position, Color.white, message);
                }
                if (cm)
                {
                    cm.SetOffset(offset);
                    offset.y -= 60;
                }
                message = string.Empty;
            }

            //Adds skull island material
            if (_skullAmount > 0)
            {
                // Skulls have no storage check and are always added in full.
                GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + _skullAmount);
                cm = GUIManager.Instance.ShowCollectMessage3D(_skullAmount, "radial_skull_icon", cachedTransform.position, Color.white, message);
                if (cm) cm.SetOffset(offset);
            }
        }

        RemoveBarrel();
    }

    private void CollectPopUp()
    {
        //don't show popup for others islands
        if (!_isIsland) return;
        //show gui colect dialog
        GUIManager.Instance.ShowReceiveGiftDialog(this);
    }

    //Hide barrel
    public void HideBarrel()
    {
        ShowHiddenMark();

        if (ChestRoot != null) ChestRoot.transform.localPosition = Vector3.one * -10000f;
    }

    //Detaches barrel and delete it
    public void RemoveBarrel()
    {
        // On the island the building that holds the barrel is destroyed through BuildingManager.
        // Otherwise only the barrel's own GameObject is destroyed.
        if (m_Building != null && _isIsland)
        {
            BuildingManager.Instance.DestroyBuilding(m_Building);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Looks up the key in the "Sheet1" sheet and shows the text as an important message.
    /// </summary>
    void ShowGenericIslandMessage(string key)
    {
        string message = Language.Get(key, "Sheet1");
        GUIManager.Instance.ShowImportantMessage(message);
    }
}
