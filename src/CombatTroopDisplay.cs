using UnityEngine;

/// <summary>
/// Component pairing one label with one icon sprite for other code to fill.
/// </summary>
public class CombatTroopDisplay : MonoBehaviour
{
    public UILabel _label;
    public UISprite _icon;
}
