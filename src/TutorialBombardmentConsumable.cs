/*
 * Runs a scripted tutorial that introduces the ShipSupport consumable during a battle.
 * PrepareFirstRun hides the battle panel and halts the raid simulation, and each call to Run then
 * acts on CurrentTutorialStep. The steps spawn a decorative figure and wait for it to appear, show
 * two guide texts, move the figure to the consumable button, then grant three charges with
 * effects. A closing text follows, and the last step restores the raid simulation. The setup/poll
 * pattern of the base class controls each step.
 */
using UnityEngine;

public class TutorialBombardmentConsumable : TutorialBase
{
    /// <summary>
    /// boss, consumablePosition and bombardment link steps 1, 5 and 6. burst and teeth hold the
    /// step 6 effects, whose destruction ends that step.
    /// </summary>
    private ConsumableTutorial boss;
    private Transform consumablePosition;
    private PlaceableItem bombardment;
    private GameObject burst;
    private GameObject teeth;
    
    public override int GetPriority()
    {
        return 9000;
    }
    
    public override bool IsComplete()
    {
        return true;
    }
    
    public override void PrepareFirstRun()
    {
        // StartDelay is set before StartTime so that AllowRunFromTime equals the current time and
        // step 0 can run at once.
        StartDelay      = 0f;
        StartTime       = Time.realtimeSinceStartup;
        ShouldAbort     = false;
        // Setting step 0 through the property also puts the displayed step at -1, so step 1's
        // setup is not skipped later.
        CurrentTutorialStep = 0;
        
        UnitManager.Instance.UnlockConsumable( PowerupType.ShipSupport , 1 );
        
        if( BattleControl.Instance )
        {
            BattleControl.Instance.ShowPanel( false );
        }
        
        if( RaidManager.Instance != null )
        {
            RaidManager.Instance.HaltRaidSimulation();
        }
    }
    
    public override void CheckForAbort()
    {
        // No check for this tutorial
    }
    
    public override void Run()
    {
        CheckForAbort();
        
        // Wait for the start delay to pass
        if( Time.realtimeSinceStartup < AllowRunFromTime )
        {
            return;
        }

        switch( CurrentTutorialStep )
        {
            // The raid is halted again here, and the step advances on the same call.
            case 0: // Deactivate battle events
            {
                if( RaidManager.Instance )
                {
                    RaidManager.Instance.HaltRaidSimulation();
                }

                AdvanceStep();
            }break;
            case 1: // Show the boss
            {
                // boss is null on the first entry, so the setup branch runs first and the step
                // advances once the appear animation reports that it is complete.
                if( boss != null && boss.appearComplete )
                {
                    AdvanceStep();
                }
                else if( CurrentDisplayedStep < CurrentTutorialStep )
                {
                    UnityEngine.Object bossPrefab = Resources.Load( "Misc/BombardmentDecorative" );
                    
                    if( bossPrefab )
                    {
                        GameObject bobj = UnityEngine.Object.Instantiate( bossPrefab ) as GameObject;

                        if( bobj )
                        {
                            boss = bobj.GetComponent<ConsumableTutorial>();
                            
                            if( boss )
                            {
                                // The figure is placed at the world origin at unit scale before
                                // its appear animation starts.
                                boss.transform.position = Vector3.zero;
                                boss.transform.localScale = Vector3.one;
                                boss.StartAppear();
                            }
                        }
                    }
                    
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
            }break;
            case 2: // Show text
            {
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

                // The guide is shown with true here, and step 3 passes false for its text.
                if( TutorialsManager.Instance.IsElementClicked( ref toCheckAdvancement ) )
                {
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement() )
                    {
                        TutorialsManager.Instance.DismissGuide( false );
                    }
                    
                    AdvanceStep();
                }
                else if( CurrentDisplayedStep < CurrentTutorialStep )
                {
                    TutorialsManager.Instance.ShowTutorialGuide( "CONSUMABLE_STRANGE_TIDES_1" , true );
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
            }break;
            case 3:
            {
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

                if( TutorialsManager.Instance.IsElementClicked( ref toCheckAdvancement ) )
                {
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement() )
                    {
                        TutorialsManager.Instance.DismissGuide( false );
                    }
                    
                    // Skipping by 2 moves from step 3 straight to step 5; Run has no case 4.
                    AdvanceStep( 2 );
                }
                else if( CurrentDisplayedStep < CurrentTutorialStep )
                {
                    TutorialsManager.Instance.ShowTutorialGuide( "CONSUMABLE_STRANGE_TIDES_2" , false );
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
            }break;
            case 5: // Move to the consumable icon
            {
                if( boss.moveComplete )
                {
                    AdvanceStep();
                }
                else if( CurrentDisplayedStep < CurrentTutorialStep )
                {   
                    toHighlight.Clear();

                    if( BattleControl.Instance )
                    {
                        // The battle panel, hidden since PrepareFirstRun, comes back here with
                        // this tutorial's buttons, so the ShipSupport item can be looked up next.
                        BattleControl.Instance.ShowPanel( true );
                        BattleControl.Instance.AddTutorialButtons( TutorialsManager.Tutorial.BombardmentConsumable );
                    }

                    bombardment = PlaceableItem.GetItemByType( PowerupType.ShipSupport );

                    if( bombardment )
                    {
                        consumablePosition = bombardment.transform;
                        // The figure moves to the transform of the consumable's button, and its
                        // moveComplete flag ends this step.
                        boss.StartMovement( consumablePosition );
                    }

                    CurrentDisplayedStep = CurrentTutorialStep;
                }
            }break;
            case 6: // Enable the consumable
            {
                if( CurrentDisplayedStep < CurrentTutorialStep )
                {
                    UnityEngine.Object burstPrefab = Resources.Load( "Particles/StPatrick/UpgradeButtonParticle" );
                     
                    if( burstPrefab )
                    {
                        burst = UnityEngine.Object.Instantiate( burstPrefab , Vector3.zero , Quaternion.identity ) as GameObject;
                        
                        if( burst )
                        {
                            burst.transform.localScale = Vector3.one;
                            // The burst appears where the figure stands just before the figure is
                            // destroyed.
                            burst.transform.localPosition = boss.transform.position;
                            UnityEngine.Object.Destroy( burst , 2f );
                        }
                    }
                    
                    if( boss )
                    {
                        UnityEngine.Object.Destroy( boss.gameObject );
                    }
                    
                    if( consumablePosition )
                    {
                        UnityEngine.Object teethPrefab = Resources.Load( "Particles/DailyMissions/DailyMissions_TapUncommonCard" );
                         
                        if( teethPrefab )
                        {
                            teeth = UnityEngine.Object.Instantiate( teethPrefab , Vector3.zero , Quaternion.identity ) as GameObject;
                            
                            if( teeth )
                            {
                                // The effect is parented to the consumable button, so it plays on
                                // the button itself.
                                teeth.transform.parent = consumablePosition;
                                teeth.transform.localScale = Vector3.one;
                                teeth.transform.localPosition = Vector3.zero;
                                UnityEngine.Object.Destroy( teeth , 2f );
                            }
                        }
                    }
                    
                    // Three charges are added to the unit manager, and the button is set to show 3
                    // and enabled.
                    UnitManager.Instance.AddConsumable( PowerupType.ShipSupport , 3 );
                    
                    if( bombardment != null )
                    {
                        bombardment.SetAmount( 3 );
                        bombardment.SetEnabled( true , true );
                    }
                    
                    AudioManager.sharedInstance.playSfx("consumable_finished");
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                else if( burst == null && teeth == null )
                {
                    AdvanceStep();
                }
            }break;
            case 7: // Show end text
            {
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

                if( TutorialsManager.Instance.IsElementClicked( ref toCheckAdvancement ) )
                {
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement() )
                    {
                        TutorialsManager.Instance.DismissGuide( false );
                    }
                    
                    AdvanceStep();
                }
                else if( CurrentDisplayedStep < CurrentTutorialStep )
                {
                    TutorialsManager.Instance.ShowTutorialGuide( "CONSUMABLE_BATTLE_START" , false );
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
            }break;
            case 8: // Restore battle events
            {
                // Step 8 restores the raid simulation and marks the step as displayed without
                // advancing, so the tutorial stays on this step.
                if( RaidManager.Instance )
                {
                    RaidManager.Instance.SetRaidSimulation();
                }
                
                CurrentDisplayedStep = CurrentTutorialStep;
            }break;
        }
    }
    
    public override void OnComplete()
    {
        base.OnComplete();
    }
}
