/*
 * Component holding references to the buttons, labels and background sprite of one log row; it has
 * no behaviour, so other code fills these fields.
 */
using UnityEngine;

public class BattleLogItem : MonoBehaviour
{
    public GameObject _replayButton;
    public GameObject _attackButton;
    public UILabel _name;
    public UILabel _level;
    public UILabel _result;
    public UILabel _percentage;
    public UILabel _notoriety;
    public UILabel _goldAmount;
    public UILabel _rumAmount;
    public UILabel _attackTime;
    public UISprite _background;
}
