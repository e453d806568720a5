/*
 * Unity component for one trainable unit that holds a link to its parent BuildingBarracksPanel,
 * the unit type and stats, its name, price and currency widgets, a train button and stat bars.
 */
using UnityEngine;

public class UnitTrainingPanel : MonoBehaviour 
{
    public BuildingBarracksPanel ParentPanel;
    public UnitTypes     UnitType;
    public UnitStat     UnitStats;
    public UILabel           UnitName;
    public UISprite        UnitSprite;
    public UILabel          Price;
    public UISprite     Currency;
    public UILabel         Amount;
    public UISprite     Background;
    public UISprite ButtonBackground;
    public UILabel            Info;
    public HireButton   TrainButton;
    public BarracksStatsBar[] StatBars;
}
