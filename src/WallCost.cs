/*
 * Writes a gold cost to a label, coloured red when the local player holds less gold than the cost.
 */
using UnityEngine;

public class WallCost : MonoBehaviour
{
    public UILabel GoldCost;
    public UILabel DefensiveCost;
    
    internal void UpdateGoldCost(int _cost)
    {
        if (GoldCost != null)
        {
            // Without a GameManager the label keeps its old text and colour; equal gold counts as
            // affordable and stays white.
            if (GameManager.Instance != null)
            {
                if (GameManager.Instance.LocalPlayerGoldAmount() < _cost)
                {
                    GoldCost.color = Color.red;
                }
                else
                {
                    GoldCost.color = Color.white;
                }

                GoldCost.text = _cost.ToString();
            }
        }
    }
}
