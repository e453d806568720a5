/*
 * Runs a buried treasure chest under a building. In the local player's own stronghold the chest
 * stays hidden until pressed. BeginCollect then reveals it and stops listening to presses, and one
 * second later Collect grants the token amount, shows the collect message and opens the building's
 * received-message dialog. In any other level, Start plays the burying sound and effect and, when
 * the Build clip ends, shows the hidden mark and moves the chest out of sight. The isOwnStronghold
 * flag, set in Start, gates the press subscription, BeginCollect and Collect.
 */
using UnityEngine;

public class SpecialGift : TouchableObject
{
    public int        amount;
    public string     m_CollectSfx;
    public GameObject m_CollectParticleResource;
    public Animation ChestAnimatorComponent;
    public GameObject ChestRoot;
    public Renderer HiddenMarkRenderer;
    public GameObject BuryParticleEffect;

    /// <summary>
    /// The nearest Building above this object. Its data supplies the author name, the message text
    /// and the dialog contents. It is null when the chest has no building parent.
    /// </summary>
    private Building m_ParentBuilding = null;

    private bool isOwnStronghold = false;

    void Awake()
    {
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Only the own-stronghold case subscribes to onPress in Start, so only that case
        // unsubscribes here.
        if (isOwnStronghold)
        {
            Destroyed();
        }
    }

    public override void Start()
    {
        if (ChestAnimatorComponent == null)
        {
            if (ChestRoot != null)
            {
                // Moving the chest 10000 units away on every local axis hides it without
                // deactivating it. BeginCollect brings it back to its parent's origin.
                ChestRoot.transform.localPosition = Vector3.one*(-10000);
            }
        }
        else
        {
            if (ChestAnimatorComponent.GetClip("Build"))
            {
                ChestAnimatorComponent.Play("Build");
            }
        }

        m_ParentBuilding = NGUITools.FindInParents<Building>(gameObject);
        // Requires GameManager's current level to be set by the time Start runs.
        isOwnStronghold = GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD;

        if(isOwnStronghold)
        {
            if (ChestRoot != null)
            {
                ChestRoot.transform.localPosition = Vector3.one*(-10000);
            }
            Initialized();
        }
        else
        {
            if (HiddenMarkRenderer) { HiddenMarkRenderer.enabled = false; }
            if (AudioManager.sharedInstance) { AudioManager.sharedInstance.playSfx("SFX/treasure_chest_bury", SoundInterruptType.DontInterrupt); }
            if (BuryParticleEffect) { Destroy(Instantiate(BuryParticleEffect, transform.position + Vector3.up, Quaternion.identity) as GameObject, 2.0f); }
            // The mark appears when the Build clip ends. With no animation component or no such
            // clip, the delay is 0.
            float buildLength = (ChestAnimatorComponent != null && ChestAnimatorComponent["Build"] != null) ? ChestAnimatorComponent["Build"].length : 0f;
            Invoke("ShowHiddenMark", buildLength);
        }
        
        base.Start();
    }

    void Initialized()
    {
        onPress += BeginCollect;
    }

    void Destroyed()
    {
        onPress -= BeginCollect;
    }
    
    void Update()
    {
    }

    public void BeginCollect(TouchableObject o)
    {
        // Presses outside the player's own stronghold do nothing.
        if (!isOwnStronghold) { return; }
        if (AudioManager.sharedInstance) { AudioManager.sharedInstance.playSfx("SFX/treasure_chest_reveal", SoundInterruptType.DontInterrupt); }
        if( ChestRoot != null )
        {
            ChestRoot.transform.localPosition = Vector3.zero;
        }
        if (HiddenMarkRenderer) { HiddenMarkRenderer.enabled = false; }
        // Unsubscribing here means that presses during the one-second wait do not start the reveal
        // again.
        Destroyed();

        if (ChestAnimatorComponent != null)
        {
            if (ChestAnimatorComponent.GetClip("Revealed") != null)
            {
                ChestAnimatorComponent.Play("Revealed");
            }
        }

        // Collect runs one second after the Revealed clip starts.
        Invoke("Collect", 1);
    }

    void ShowHiddenMark()
    {
        if (HiddenMarkRenderer)
        {
            HiddenMarkRenderer.enabled = true;
        }
        if (ChestRoot != null)
        {
            ChestRoot.transform.localPosition = Vector3.one*(-10000);
        }
    }

    void Collect()
    {
        if (!isOwnStronghold) { return; }
        if (AudioManager.sharedInstance) { AudioManager.sharedInstance.playSfx(m_CollectSfx, SoundInterruptType.DontInterrupt); }
        
        if (GUIManager.Instance != null)
        {
            EventManager.Instance.AddEvent(PirateEventCreator.TreasureTapped(0, "null"));
            string str = string.Empty;
            if (m_ParentBuilding)
            {
                // The template's {X} is replaced by the building's message author. Without a
                // parent building the text stays empty.
                str = Language.Get("TREASURE_CHEST_MESSAGE", "Text")
                            .Replace("{X}", m_ParentBuilding.Data.messageAuthorName);
            }

            if (amount > 0)
            {
                // Tokens, the collect counter, the message and the particle appear only when
                // amount is positive. An amount of zero or less grants nothing.
                GameManager.Instance.LocalPlayerData.SetTokens(GameManager.Instance.LocalPlayerData.GetTokens() + amount);
                GameManager.Instance.TreasureChestCollectCnt = GameManager.Instance.TreasureChestCollectCnt + 1;

                var msgMultiple = GUIManager.Instance.ShowCollectMessage3D(amount, "Valentine_Heart_Currency_Icon", cachedTransform.position, 
                    Color.white, str, false);

                if (m_CollectParticleResource)
                {
                    // The particle is parented to the UI root, placed at the collect message's
                    // local position, or at the root's origin if no message was returned, and
                    // removed after 2 seconds.
                    var particleEffect		 = 	Instantiate(m_CollectParticleResource, Vector3.one, Quaternion.identity) as GameObject;
                    particleEffect.transform.parent	 	=	GUIManager.Instance.uiRoot.transform;
                    particleEffect.transform.localScale = 	Vector3.zero;
                    particleEffect.transform.localPosition 	= msgMultiple ? msgMultiple.transform.localPosition : Vector3.zero;
                    Destroy(particleEffect, 2f);
                }
            }
        }

        // The event and the message panel need the parent building, which holds the message.
        if (!m_ParentBuilding)
        {
            return;
        }
        // The event reports whether the building carries a non-empty message, together with its
        // author.
        PirateEventCreator.SendReceivedSpecialGiftEvent((m_ParentBuilding.Data.messageText.Length > 0)
             , m_ParentBuilding.Data.messageAuthor);

        UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.RECEIVE_MESSAGE, true);
        if (panel)
        {
            ReceiveMessageDialog dialog = panel.GetComponent<ReceiveMessageDialog>();
            if (dialog)
            {
                dialog.Init(m_ParentBuilding);
            }
        }
    }

    void ShowMessage(string pId)
    {
        float halfScreenHeight, screenRatio;
        float textPos = 0f;
        Vector2 clickPos = UICamera.lastEventPosition;
        
        halfScreenHeight = Screen.height;
        screenRatio = 1536f / halfScreenHeight;
        if (clickPos.y < halfScreenHeight * 0.5f)
        {
            textPos = -(halfScreenHeight * 0.5f - clickPos.y);
        }
        else if (clickPos.y > halfScreenHeight * 0.5f)
        {
            textPos = clickPos.y - halfScreenHeight * 0.5f;
        }
        
        textPos *= screenRatio;
        
        string msg;
        msg = Language.Get(pId, "Sheet1");
        
        GUIManager.Instance.ShowImportantMessage(msg);
    }
}
