/*
 * A click on this object switches the assigned selector to goToMenu; with no selector it does
 * nothing.
 */
using UnityEngine;

public class LeaderShopTabChanger : MonoBehaviour{

    public LeaderShopTabSelector shopTabSelectorPanel;
    public LeaderShopTabSelector.ShopMenu goToMenu;

    void OnClick() {
        if (this.shopTabSelectorPanel != null) {
            this.shopTabSelectorPanel.SelectShopMenu(( this.goToMenu ));
        }
    }
}
