/*
 * Presents one gang consumable for donation and sends it. Init stores the type and ids, fills the
 * image, description, title and price from UnitManager, and hooks the send button. A click runs a
 * coroutine that, when the player is short of the currency, opens a not-enough dialog, waits for
 * it to close and checks again before posting the donation. The donation counter and event are
 * recorded when the request is sent, while the price leaves the local balance only in the reply
 * callback.
 */
using UnityEngine;
using System.Collections;

public class DonationItem : MonoBehaviour
{
    public UISprite image;
    public UILabel title;
    public UILabel description;
    public UILabel price;
    public UISprite currency;
    public GameObject SendButton;

    private PowerupType _type;
    private string _uniqueId;
    private string _senderUnqueId;

    public void Init(PowerupType type, string gangId, string senderUniqueUserId)
    {
        _type = type;
        // The second argument ends up in the donate request path, and the third goes to the
        // donation event.
        _uniqueId = gangId;
        _senderUnqueId = senderUniqueUserId;
        SetImage();
        SetDescription();
        SetTitle();
        SetPrice();
        if (SendButton)
        {
            UIEventListener.Get(SendButton).onClick += SendConsumable;
        }
    }

    private void SetImage()
    {
        if (!image)
            return;

        image.spriteName = UnitManager.Instance.GetConsumableSprite(_type);
    }

    private void SetDescription()
    {
        if (!description) return;
        // The key is the upper-cased type name plus _DESC, so GangBottleOfGrog gives
        // GANGBOTTLEOFGROG_DESC. Only grog fills {X} with its stun power and {Y} with its enrage
        // duration.
        var key = _type.ToString().ToUpper() + "_DESC";
        var value = Language.Get(key, "Text");
        if (_type == PowerupType.GangBottleOfGrog)
        {
            int amount = UnitManager.Instance.GetUnitConsumablePower_STUN(_type);
            float time = UnitManager.Instance.GetUnitConsumableDuration_ENRAGE(_type);
            value = value.Replace("{X}", amount.ToString()).Replace("{Y}", time.ToString());
        }
        description.text = value;
    }

    private void SetPrice()
    {
        var cost = UnitManager.Instance.GetUnitConsumablePrice(_type);
        var sprite = string.Empty;

        // A currency outside these three leaves the icon sprite name empty.
        switch (UnitManager.GetConsumableCurrency(_type))
        {
            case InGameCurrency.GOLD:
                sprite = "coin_icon";
                break;
            case InGameCurrency.RUM:
                sprite = "rum_icon";
                break;
            case InGameCurrency.SKULLS:
                sprite = "skull_icon";
                break;
            default:
                break;
        }

        if (price)
        {
            price.text = cost.ToString();
            // Red marks a price the player cannot pay right now.
            if (!CanAfford(_type))
            {
                price.color = Color.red;
            }
        }

        if (currency)
        {
            currency.spriteName = sprite;
        }
    }

    private void SetTitle()
    {
        if (!title)
            return;

        title.text = Language.Get(_type.ToString().ToUpper(), "Text");
    }

    void SendConsumable(GameObject go)
    {
        StartCoroutine(SendConsumableCoroutine());
    }

    IEnumerator SendConsumableCoroutine()
    {
        string error = string.Empty;

        // The dialog is given the shortfall: a 500 gold price with 320 gold in hand asks for 180
        // gold and no rum.
        if (!CanAfford(_type))
        {
            var neededAmount = UnitManager.Instance.GetUnitConsumablePrice(_type);
            InGameCurrency currency = UnitManager.GetConsumableCurrency(_type);
            switch (currency)
            {
                case InGameCurrency.GOLD:
                    GUIManager.Instance.ShowNotEnoughResourcesDialog(neededAmount - GameManager.Instance.LocalPlayerGoldAmount(), 0);
                    error = "ERROR_OUT_OF_GOLD";
                    break;
                case InGameCurrency.RUM:
                    GUIManager.Instance.ShowNotEnoughResourcesDialog(0, neededAmount - GameManager.Instance.LocalPlayerRumAmount());
                    error = "ERROR_OUT_OF_RUM";
                    break;
                case InGameCurrency.SKULLS:
                    GUIManager.Instance.ShowNotEnoughSkullsDialog(neededAmount - GameManager.Instance.GetSkullAmount());
                    error = "ERROR_OUT_OF_SKULLS";
                    break;
                default:
                    break;
            }
        }

        // Waiting lets the player top up from the dialog before the balance is checked again.
        while (GUIManager.Instance.NotEnoughDialogOpen)
        {
            yield return null;
        }

        // If the player is still short after the dialog, the matching text from the Errors table
        // is shown and nothing is sent.
        if (!CanAfford(_type))
        {
            var manager = GUIManager.Instance;
            var text = Language.Get(error, "Errors");
            manager.ShowImportantMessage(text);
            yield break;
        }

        // send request to BE
        var storeMissionRequest = new JSONObject(JSONObject.Type.OBJECT);
        // The body holds the sender's player id and the upper-cased type, and is sent compactly
        // printed under the data field.
        storeMissionRequest.AddField("sender", GameManager.Instance.GetPlayerId());
        storeMissionRequest.AddField("type", _type.ToString().ToUpper());

        // The counter and event are recorded here, before the server answers.
        ++GameManager.Instance.LocalPlayerData.ConsumablesDonated;
        PirateEventCreator.GangConsumableDonate(_type, _senderUnqueId);

        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/gang_consumable/donate/" + _uniqueId, new Hashtable() { { "data", storeMissionRequest.Print(false) } },
                                     DonateConsumableCallback, false, 0));
    }

    private bool CanAfford(PowerupType t)
    {
        var neededAmount = UnitManager.Instance.GetUnitConsumablePrice(t);
        var cur = 0;
        InGameCurrency type = UnitManager.GetConsumableCurrency(t);
        switch (type)
        {
            case InGameCurrency.GOLD:
                cur = GameManager.Instance.LocalPlayerGoldAmount();
                break;
            case InGameCurrency.RUM:
                cur = GameManager.Instance.LocalPlayerRumAmount();
                break;
            case InGameCurrency.SKULLS:
                cur = GameManager.Instance.GetSkullAmount();
                break;
        }

        // An unknown currency leaves the balance at 0, so it counts as affordable only at a price
        // of 0 or less.
        return neededAmount <= cur;
    }

    /// <summary>
    /// Applies the cost to the local balance only after the server replies; gold and rum are taken
    /// through the remove methods, while skulls are reduced directly.
    /// </summary>
    private void AddResource()
    {
        var neededAmount = UnitManager.Instance.GetUnitConsumablePrice(_type);
        var type = UnitManager.GetConsumableCurrency(_type);
        switch (type)
        {
            case InGameCurrency.GOLD:
                GameManager.Instance.RemoveGold(neededAmount);
                break;
            case InGameCurrency.RUM:
                GameManager.Instance.RemoveRum(neededAmount);
                break;
            case InGameCurrency.SKULLS:
                var playerData = GameManager.Instance;
                playerData.SetSkullAmount(playerData.GetSkullAmount() - neededAmount);
                break;
        }
    }

    private void DonateConsumableCallback(string response)
    {
        // After a reply the success message shows, the price is deducted and the panel closes back
        // to the HUD.
        string message = Language.Get("DONATE_SUCCESS", "Text");
        GUIManager.Instance.ShowImportantMessage(message);

        AddResource();

        GUIManager.Instance.HideCurrentInGamePanel();
        GUIManager.Instance.SetHUDActive(true);
    }
}
