/*
 * Abstract base for step-driven tutorials whose subclasses advance through numbered steps in Run.
 * Each step follows one pattern: while CurrentDisplayedStep is below CurrentTutorialStep, the
 * step's setup has not run yet, so the setup runs once and then copies the current step into the
 * displayed step. Later calls poll for completion and move on through AdvanceStep or
 * BacktrackStep. Both go through JumpToStep, whose setter lowers the displayed step back to step −
 * 1, and that makes the new step's setup run again. NextStepDelay and StartTime set
 * AllowRunFromTime, which WaitForRun checks. The Allow* virtuals let a tutorial gate game
 * features.
 */
using UnityEngine;

public abstract class TutorialBase
{
    /// <summary>
    /// Result of ShowSpeechBubble: the bubble was just shown (SHOW_BUBBLE), it was dismissed and
    /// the step advanced (ADVANCE), or it is still waiting (IDLE).
    /// </summary>
    public enum SpeechResult : byte
    {
        IDLE        = 0,
        SHOW_BUBBLE = 1,
        ADVANCE     = 2
    }

    private bool m_abort;
    private int m_currentTutorialStep;
    /// <summary>
    /// Starting at -1 keeps it below step 0, so the setup for the first step runs.
    /// </summary>
    private int m_currentDisplayedStep = -1;
    private float m_startTime;

    /// <summary>
    /// Set to true by the CurrentTutorialStep setter only when the step moves backward, and cleared
    /// by any forward move or reset.
    /// </summary>
    protected bool BacktrackedStep;
    protected float StartDelay;
    protected float AllowRunFromTime;

    /// <summary>
    /// These descriptors are reused as scratch objects, so each use clears them first to drop
    /// fields left from an earlier element.
    /// </summary>
    protected TutorialElementDescriptor toCheckAdvancement;
    protected TutorialElementDescriptor toCheckBackTrack;
    protected TutorialElementDescriptor toHighlight;
    protected TutorialElementDescriptor fromHighlight;

    public bool ShouldAbort { get { return m_abort; } set { m_abort = value; } }
    public int CurrentDisplayedStep { get { return m_currentDisplayedStep; } set { m_currentDisplayedStep = value; } }
    /// <summary>
    /// Any value ≤ 0 resets to step 0 with the displayed step at -1. A different value sets the
    /// displayed step to value − 1, for example going from 3 to 5 gives displayed 4, and 4 &lt; 5
    /// makes step 5's setup run. Setting the current value again changes nothing, so it does not
    /// repeat the setup.
    /// </summary>
    public virtual int CurrentTutorialStep { get { return m_currentTutorialStep; } set { if ( value <= 0 ) { m_currentTutorialStep = 0; CurrentDisplayedStep = -1; BacktrackedStep = false; } else if ( value > m_currentTutorialStep ) { m_currentTutorialStep = value; CurrentDisplayedStep = m_currentTutorialStep - 1; BacktrackedStep = false; } else if ( value < m_currentTutorialStep ) { m_currentTutorialStep = value; CurrentDisplayedStep = m_currentTutorialStep - 1; BacktrackedStep = true; } } }

    public TutorialBase()
    {
        m_currentTutorialStep   = 0;
        m_currentDisplayedStep  = -1;
        // All four descriptors are created here, so subclasses can Clear and fill them without
        // null checks.
        toCheckAdvancement      = new TutorialElementDescriptor();
        toCheckBackTrack        = new TutorialElementDescriptor();
        toHighlight             = new TutorialElementDescriptor();
        fromHighlight           = new TutorialElementDescriptor();
    }
    
    public abstract bool IsComplete();
    public abstract int GetPriority();
    public abstract void PrepareFirstRun();
    public abstract void Run();

    /// <summary>
    /// By default every feature is allowed except quitting; each tutorial overrides only what it
    /// restricts.
    /// </summary>
    public virtual bool AllowSpawning()                                     { return true; }
    public virtual bool AllowUnitHiring( UnitTypes unitType )               { return true; }
    public virtual bool AllowConstruction( eBuildingType building , int lvl){ return true; }
    public virtual bool AllowBuildingRadialMenu( Building building )       { return true; }
    public virtual bool AllowBuildingShopCategory( eBuildingShopCategory c ){ return true; }
    public virtual bool AllowSettingsMenu()                                 { return true; }
    public virtual bool AllowGridUnblocking()                               { return true; }
    public virtual bool AllowBuildingDestroying( Building building )        {  return true; }
    public virtual bool AllowBulletTime()                                   { return true; }
    public virtual bool AllowBattleMenu()                                   { return true; }
    public virtual bool AllowQuitting()                                     { return false; }

    /// <summary>
    /// Sets the abort flag read through ShouldAbort and empties the advancement, backtrack and
    /// highlight descriptors.
    /// </summary>
    protected void Abort()
    {
        m_abort = true;

        toCheckAdvancement.Clear();
        toCheckBackTrack.Clear();
        toHighlight.Clear();
    }
    
    /// <summary>
    /// The offset can skip steps: from step 3, AdvanceStep(2) lands on step 5.
    /// </summary>
    protected void AdvanceStep( int offset = 1 )
    {
        JumpToStep( m_currentTutorialStep + offset );
    }
    
    protected void JumpToStep( int step )
    {
        // Without a TutorialsManager instance nothing happens and the step stays the same.
        if( TutorialsManager.Instance != null )
        {
            // Clamping at 0 turns a backtrack past the start into a reset to step 0 with the
            // displayed step at -1.
            CurrentTutorialStep = Mathf.Max( 0 , step );
            TutorialsManager.Instance.ClearHighlights();
            // Clicks from the previous step are cleared so they cannot satisfy the next step's
            // IsElementClicked check right away.
            TutorialsManager.Instance.ClearClickedElements();
            GUIManager.Instance.HideReminderMessage();
        }
    }
    
    protected void BacktrackStep( int offset = 1 )
    {
        JumpToStep( m_currentTutorialStep - offset );
    }
    
    /// <summary>
    /// With delay 1 at realtimeSinceStartup 10, AllowRunFromTime becomes 11. Real time is used, so
    /// a change to time scale does not stretch the wait.
    /// </summary>
    protected void NextStepDelay( float delay )
    {
        StartDelay          = delay;
        m_startTime         = Time.realtimeSinceStartup;
        AllowRunFromTime    = m_startTime + delay;
    }

    public float StartTime
    {
        get { return m_startTime; }
        // AllowRunFromTime is computed from the StartDelay already stored, so StartDelay must be
        // set before StartTime.
        set
        {
            m_startTime = value;
            AllowRunFromTime = m_startTime + StartDelay;
        }
    }
    
    public virtual TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.NONE;
    }
    
    public virtual bool IsReadyToStart()
    {
        return false;
    }
    
    public virtual void CheckForAbort(){}
    public virtual void OnComplete(){}
    
    /// <summary>
    /// True means the tutorial should keep waiting: the delay has not passed or the
    /// tutorial-complete panel is open.
    /// </summary>
    protected bool WaitForRun()
    {
        // Wait for delay time or for the tutorial complete panel
        float currTime = Time.realtimeSinceStartup;

        if( currTime < AllowRunFromTime )
        {
            return true;
        }
        else if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.TUTORIAL_COMPLETE )
        {
            return true;
        }
        
        return false;
    }
    
    protected bool IsBuildingBeingMoved( eBuildingType t )
    {
        // The result is false only when a building is being moved and the first moved one exists
        // but is of a different type. In every other case it is true, including when nothing is
        // being moved.
        bool b = true;

        if( BuildingManager.Instance.IsBuildingBeingMoved() )
        {
            Building movedBuilding = BuildingManager.Instance.MovedBuildings[ 0 ];

            if( movedBuilding )
            {
                b = movedBuilding.buildingType == t;
            }
        }

        return b;
    }
    
    protected virtual TutorialBase.SpeechResult ShowSpeechBubble( string text ,
                                                        bool waitForInput = false , string nextText = null , 
                                                        eTutorialGuide tutorialGuide = eTutorialGuide.CREEPY_GUY ,
                                                        bool hideIfNotAdvancing = false )
    {
        // On the first call for a step the guide is shown and the step is marked as displayed.
        // Later calls fall through to polling for the dismiss button.
        if ( CurrentDisplayedStep < CurrentTutorialStep )
        {
            TutorialsManager.Instance.ShowTutorialGuide( tutorialGuide , text , waitForInput , nextText, hideIfNotAdvancing );
            CurrentDisplayedStep = CurrentTutorialStep;
            return SpeechResult.SHOW_BUBBLE;
        }
        
        toCheckAdvancement.Clear();
        toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
        
        if( TutorialsManager.Instance.IsElementClicked( ref toCheckAdvancement ) )
        {
            // If the guide is not ready to advance, it is dismissed here before the step moves on.
            if( !TutorialsManager.Instance.GuideReadyForAdvancement() )
            {
                TutorialsManager.Instance.DismissGuide( false );
            }
            
            AdvanceStep( 1 );
            return SpeechResult.ADVANCE;
        }

        return SpeechResult.IDLE;
    }

    protected void EnsureEnoughResources( int gold , int rum )
    {
        // Check that we have enough gold
        if( gold > 0 )
        {
            int gloc = GameManager.Instance.LocalPlayerGoldAmount();
            
            // The player is topped up only to the required amount. For example, needing 500 gold
            // with 320 in hand adds 180, and the reward event records 180.
            if( gloc < gold )
            {
                int goldDiff = Mathf.Max( 0 , gold - gloc );
                GameManager.Instance.AddGold(goldDiff, false);
                PirateEventCreator.CollectReward( "Tutorial related" , goldDiff , 0 , 0 , 0 , 0 );
            }
        }

        // And that we have enough rum
        if( rum > 0 )
        {
            int rloc = GameManager.Instance.LocalPlayerRumAmount();
            
            if( rloc < rum )
            {
                int rumDiff = Mathf.Max( 0 , rum - rloc );
                GameManager.Instance.AddRum(rumDiff, false);
                PirateEventCreator.CollectReward( "Tutorial related" , 0 , rumDiff , 0 , 0 , 0 );
            }
        }
    }

    protected void EnsureEnoughResources( PriceData pd )
    {
        // A null price does nothing; otherwise the gold and rum prices read from pd go to the
        // integer overload.
        if( pd == null )
        {
            return;
        }

        int rum = 0, gold = 0;

        pd.TryGetPrice( InGameCurrency.RUM , out rum );
        pd.TryGetPrice( InGameCurrency.GOLD , out gold );

        EnsureEnoughResources( gold , rum );
    }

    protected virtual void GoToConstructionMenu( eBuildingType type , string reminderKey = null )
    {
        // If the construction menu is already open, the step completes at once, even before any
        // setup has run.
        if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU )
        {
            if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "64 - Going to BLACKSMITH construction menu dialog end" );
                PirateEventCreator.FirstTimeExperience( 43 );
            }
            
            if( type == eBuildingType.GOLD_STORAGE )
            {
                PirateEventCreator.RecordFTUE( "20 - Going to goldstorage construction menu dialog end" );
                PirateEventCreator.FirstTimeExperience( 20 );
            }
            
            GUIManager.Instance.HideReminderMessage();
            AdvanceStep( 1 );
        }
        else if( CurrentDisplayedStep < CurrentTutorialStep )
        {
            if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "63 - Going to BLACKSMITH construction menu dialog begin" );
            }
            
            if( type == eBuildingType.GOLD_STORAGE )
            {
                PirateEventCreator.RecordFTUE( "19 - Going to goldstorage construction menu dialog begin" );
            }
            
            // The CONSTRUCTION HUD element is unlocked and shown so that the highlighted
            // build-menu button can be reached.
            CurrentDisplayedStep = CurrentTutorialStep;
            HUDElement.Unlock( eHUDElement.CONSTRUCTION ); 
            HUDElement.ShowElement( eHUDElement.CONSTRUCTION );
            
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement( ref toHighlight );

            // The reminder message, and for gold storage the extra FirstTimeExperience event,
            // appear only when a reminder key is given.
            if( !string.IsNullOrEmpty( reminderKey ) )
            {
                if( type == eBuildingType.GOLD_STORAGE )
                {
                    PirateEventCreator.FirstTimeExperience( 19 );
                }
                
                GUIManager.Instance.ShowReminderMessage( Language.Get( reminderKey , "Tutorial" ) );
            }
        }
    }
    
    protected virtual void BuyBuilding( eBuildingType type )
    {
        if ( CurrentDisplayedStep < CurrentTutorialStep )
        {
            if( type == eBuildingType.GOLD_STORAGE )
            {
                PirateEventCreator.RecordFTUE( "21 - Buying gold storage dialog begin" );
            }
            
            if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "65 - Buying BLACKSMITH dialog begin" );
            }
            
            CurrentDisplayedStep = CurrentTutorialStep;

            // Two highlights are placed one after the other, first the shop category that holds
            // the building and then the building's own button. The shared descriptor is cleared in
            // between.
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
            toHighlight.buildingShopCategory = BuildingManager.Instance.GetBuildingShopCategoryFor( type );
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement( ref toHighlight );
            
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
            toHighlight.buildingType = type;
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement( ref toHighlight );
        }
        else
        {
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.BUILD_BUILDING_BUTTON;
            toCheckAdvancement.buildingType = type;

            if ( TutorialsManager.Instance.IsElementClicked( ref toCheckAdvancement ) )
            {
                // Once the building is bought, the construction HUD is hidden and locked again.
                HUDElement.HideElement( eHUDElement.CONSTRUCTION );
                HUDElement.Lock( eHUDElement.CONSTRUCTION );
                
                if( type == eBuildingType.BLACKSMITH )
                {
                    PirateEventCreator.RecordFTUE( "66 - Buying BLACKSMITH dialog end" );
                    PirateEventCreator.FirstTimeExperience( 45 );
                }
                
                if( type == eBuildingType.GOLD_STORAGE )
                {
                    PirateEventCreator.RecordFTUE( "22 - Buying gold storage dialog end" );
                    PirateEventCreator.FirstTimeExperience( 22 );
                }
                
                AdvanceStep( 1 );
            }
            else if ( ( GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ) )
            {
                BacktrackStep( 1 );
            }
        }
    }

    protected virtual void PlaceBuilding( eBuildingType type )
    {
        // There is no else, so the constructed check below also runs on the same call as the
        // setup.
        if( CurrentDisplayedStep < CurrentTutorialStep )
        {
            if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "67 - Place BLACKSMITH dialog begin" );
                PirateEventCreator.FirstTimeExperience( 45 );
            }
            
            if( type == eBuildingType.GOLD_STORAGE )
            {
                PirateEventCreator.RecordFTUE( "23 - Place gold storage dialog begin" );
                PirateEventCreator.FirstTimeExperience( 22 );
            }
            
            HUDElement.Unlock( eHUDElement.RADIAL_MENU_UPGRADE );
            HUDElement.ShowElement( eHUDElement.RADIAL_MENU_UPGRADE );
            m_currentDisplayedStep = CurrentTutorialStep;
        }
        
        // The HUD element unlocked depends on the type: the gold counter for gold storage and the
        // rum counter for a distillery.
        if ( TutorialsManager.Instance.IsBuildingConstructed( type ) )
        {
            if( type == eBuildingType.GOLD_STORAGE )
            {
                PirateEventCreator.RecordFTUE( "24 - Place gold storage dialog end" );
                PirateEventCreator.FirstTimeExperience( 23 );
                HUDElement.Unlock( eHUDElement.GOLD );
                HUDElement.ShowElement( eHUDElement.GOLD );
            }
            else if( type == eBuildingType.DISTILLERY )
            {
                HUDElement.Unlock( eHUDElement.RUM );
                HUDElement.ShowElement( eHUDElement.RUM );
            }
            else if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "68 - Place BLACKSMITH dialog end" );
                PirateEventCreator.FirstTimeExperience( 46 );
            }
            
            // The one-second delay is set before the advance, so the next step waits out the delay
            // before its setup runs.
            NextStepDelay( 1f );
            AdvanceStep( 1 );
        }
    }

    protected void OpenBuildingRadialMenuForUpgrade( eBuildingType type , int lvl )
    {
        if ( CurrentDisplayedStep < CurrentTutorialStep )
        {
            if( type == eBuildingType.DISTILLERY )
            {
                PirateEventCreator.RecordFTUE( "27 - Opening distillery radial menu dialog begin" );
            }
            
            CurrentDisplayedStep = CurrentTutorialStep;
            
            // The radial menu is opened for the player here; the check in the later branch only
            // confirms that it is showing that building type.
            BuildingManager.Instance.OpenBuildingRadialMenu( type , lvl );

            if( RtsCamera.instance )
            {
                Building building = Building.GetBuilding( type );
                
                if( building )
                {
                    RtsCamera.instance.JumpTo( building.cachedTransform.position , false );
                    // The camera sits 10% of the way from its minimum to its maximum distance. For
                    // example, with a minimum of 10 and a maximum of 50 it is at 14.
                    RtsCamera.instance.Distance = Mathf.Lerp( RtsCamera.instance.MinDistance , RtsCamera.instance.MaxDistance , 0.1f );
                }
            }
            
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = type;
            TutorialsManager.Instance.HighlightElement( ref toHighlight );
        }
        else
        {
            if( RadialMenu.current && RadialMenu.current.IsBuildingOfType( type ) )
            {
                if( type == eBuildingType.DISTILLERY )
                {
                    PirateEventCreator.RecordFTUE( "28 - Opening distillery radial menu dialog end" );
                    PirateEventCreator.FirstTimeExperience( 15 );
                }
                
                AdvanceStep();
            }
        }
    }

    protected void UpgradeBuilding( eBuildingType type , int level )
    {
        if ( CurrentDisplayedStep < CurrentTutorialStep )
        {
            if( type == eBuildingType.DISTILLERY )
            {
                PirateEventCreator.RecordFTUE( "29 - Upgrading distillery to level 2 dialog begin" );
            }
            
            if( type == eBuildingType.BLACKSMITH )
            {
                PirateEventCreator.RecordFTUE( "85 - Upgrading BLACKSMITH to level 2 dialog begin" );
            }

            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
            TutorialsManager.Instance.HighlightElement( ref toHighlight );
        }
        else
        {
            if ( TutorialsManager.Instance.IsBuildingUpgraded( type , level ) )
            {
                if( type == eBuildingType.DISTILLERY )
                {
                    PirateEventCreator.RecordFTUE( "30 - Upgrading distillery to level 2 dialog end" );
                }
                
                if( type == eBuildingType.BLACKSMITH )
                {
                    PirateEventCreator.RecordFTUE( "86 - Upgrading BLACKSMITH to level 2 dialog end" );
                }
                
                AdvanceStep( 1 );
            }
            else if ( !GUIManager.Instance.AnyInGameWindowVisible && !TutorialsManager.Instance.IsBuildingBeingUpgraded( type ) )
            {
                BacktrackStep( 1 );
            }
            else if( TutorialsManager.Instance.IsBuildingBeingUpgraded( type ) && toHighlight.element != eHLElement.INSTANT_FINISH )
            {
                TutorialsManager.Instance.ClearHighlights();
                toHighlight.Clear();
                toHighlight.element = eHLElement.BUILDING;
                toHighlight.buildingType = type;
                TutorialsManager.Instance.HighlightElement( ref toHighlight );

                toHighlight.Clear();
                toHighlight.element = eHLElement.INSTANT_FINISH;
                TutorialsManager.Instance.HighlightElement( ref toHighlight );
                    
                toHighlight.Clear();
                toHighlight.element = eHLElement.INSTANT_FINISH;
                toHighlight.buildingType = type;
                TutorialsManager.Instance.HighlightElement( ref toHighlight );
            }
        }
    }
}
