/*
 * Shows a summary of attacks on the player: it totals wins, losses, stolen gold, rum and skulls
 * and the net notoriety from a list of JSON attack records, writes them to labels, and passes the
 * stolen amounts to the GameManager as fake resource amounts. Any of the three buttons resets
 * those amounts and posts an empty JSON object to the player's attack path, so ShowBattleResults
 * is what a close undoes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class WelcomeScreen : MonoBehaviour
{
    public GameObject _closeButton;

    public GameObject _okButton;
    public GameObject _logButton;
    public GameObject lostGoldIcon;
    public GameObject lostRumIcon;
    public UILabel wonLabel;
    public UILabel wonSkulls;
    public UILabel wonCrowns;
    public UILabel lostLabel;
    public UILabel lostGold;
    public UILabel lostRum;
    public UILabel noLostBattlesLabel;

    void Start()
    {
        if (_closeButton != null)
        {
            // All three buttons share one handler; each button left null is skipped.
            UIEventListener.Get(_closeButton).onClick += OnCloseButtonClicked;
        }

        if (_okButton != null)
        {
            UIEventListener.Get(_okButton).onClick += OnCloseButtonClicked;
        }

        if (_logButton != null)
        {
            UIEventListener.Get(_logButton).onClick += OnCloseButtonClicked;
        }
    }

    void OnCloseButtonClicked(GameObject _obj)
    {
        GameManager.Instance.ResetFakeResourceAmounts();

        // The posted data is an empty JSON object, printed to a string and sent as the single
        // "data" parameter.
        JSONObject attackOutcomes = new JSONObject(JSONObject.Type.OBJECT);

        NetworkManager networkManager = NetworkManager.Instance;
        string _URLPath = "/attack/" + GameManager.Instance.GetPlayerId();
        Hashtable _params = new Hashtable();
        _params.Add("data", attackOutcomes.Print());

        networkManager.BeginNetworkRequest(new NetworkRequest(_URLPath, _params, null, false, 0));
    }

    /// <summary>
    /// Each item is one attack record; absent keys count as zero through GetJSONIntValue, so an
    /// empty list gives 0 wins, 0 losses and zero totals on every label.
    /// </summary>
    internal void ShowBattleResults(List<JSONObject> items)
    {
        int _stealGold = 0;
        int _stealRum = 0;
        int _stealSkull = 0;
        int _skullScore = 0;
        int _wins = 0;
        int _losses = 0;

        foreach (JSONObject _item in items)
        {
            _stealGold += GetJSONIntValue(_item, "gold");
            _stealRum += GetJSONIntValue(_item, "rum");
            _stealSkull += GetJSONIntValue(_item, "skull_reward");

            // Notoriety is negated before summing: a record with 15 adds -15 and one with -10 adds
            // +10.
            int _score = GetJSONIntValue(_item, "notoriety") * -1;

            _skullScore += _score;

            int _stars = GetJSONIntValue(_item, "stars");

            // One or more stars counts as a loss; zero stars counts as a win and also adds one to
            // the ATTACKS_DEFENDED mission stat.
            if (_stars >= 1)
            {
                ++_losses;
            }
            else
            {
                ++_wins;
                MissionManager.Instance.IncStat(MissionManager.StatsTypes.ATTACKS_DEFENDED, 1);
            }
        }

        // Positive totals get an explicit plus, e.g. 25 shows "+25"; zero shows "0" and negatives
        // keep the minus from ToString, e.g. "-7".
        if (_skullScore > 0)
        {
            wonCrowns.text = "+" + _skullScore;
        }
        else if (_skullScore == 0)
        {
            wonCrowns.text = "0";
        }
        else
        {
            wonCrowns.text = _skullScore.ToString();
        }

        if (_stealSkull > 0)
        {
            wonSkulls.text = "+" + _stealSkull;
        }
        else if (_stealSkull == 0)
        {
            wonSkulls.text = "0";
        }
        else
        {
            wonSkulls.text = _stealSkull.ToString();
        }

        ModifyLabels(_wins, _losses);
        ModifyLootLabels(_stealGold, _stealRum);

        // Only a net negative notoriety total turns the label red.
        if (_skullScore < 0)
        {
            wonCrowns.color = Color.red;
        }
        else
        {
            wonCrowns.color = Color.white;
        }

        // Hands the three totals to the GameManager; OnCloseButtonClicked clears them with
        // ResetFakeResourceAmounts.
        GameManager.Instance.SetFakeResourceAmounts(_stealGold, _stealRum, _stealSkull);
    }

    /// <summary>
    /// Builds "wins / losses" from localized templates, replacing {X} with the count and using the
    /// singular key only for exactly one; zero uses the plural, e.g. 1 win and 3 losses use
    /// WELCOME_BATTLE_WON and WELCOME_BATTLES_LOST.
    /// </summary>
    private void ModifyLabels(int _wins, int _losses)
    {
        StringBuilder winsMessageBuilder = new StringBuilder();
        // Creating battle won label
        if (_wins == 1)
        {
            winsMessageBuilder.Append(Language.Get("WELCOME_BATTLE_WON", "Text").Replace("{X}", _wins.ToString()));
        }
        else
        {
            winsMessageBuilder.Append(Language.Get("WELCOME_BATTLES_WON", "Text").Replace("{X}", _wins.ToString()));
        }
        winsMessageBuilder.Append(" / ");
        // Creating battle lost label
        if (_losses == 1)
        {
            winsMessageBuilder.Append(Language.Get("WELCOME_BATTLE_LOST", "Text").Replace("{X}", _losses.ToString()));
        }
        else
        {
            winsMessageBuilder.Append(Language.Get("WELCOME_BATTLES_LOST", "Text").Replace("{X}", _losses.ToString()));
        }
        wonLabel.text = winsMessageBuilder.ToString();
    }

    /// <summary>
    /// The loss widgets are always shown and the no-losses label hidden, even when both totals are
    /// zero.
    /// </summary>
    private void ModifyLootLabels(int _stealGold, int _stealRum)
    {
        NGUITools.SetActive(lostLabel.gameObject, true);
        NGUITools.SetActive(lostGold.gameObject, true);
        NGUITools.SetActive(lostRum.gameObject, true);
        NGUITools.SetActive(lostGoldIcon.gameObject, true);
        NGUITools.SetActive(lostRumIcon.gameObject, true);
        NGUITools.SetActive(noLostBattlesLabel.gameObject, false);
        lostLabel.text = Language.Get("RESOURCES_LOST", "Text");
        // Amounts above zero get a leading minus, so 120 shows "-120" while 0 stays "0".
        lostGold.text = (_stealGold > 0 ? "-" : string.Empty) + _stealGold;
        lostRum.text = (_stealRum > 0 ? "-" : string.Empty) + _stealRum;
    }

    /// <summary>
    /// Returns the string field, or an empty string when the key is absent.
    /// </summary>
    string GetJSONStringValue(JSONObject _item, string _key)
    {
        if (_item[_key] != null)
        {
            return _item[_key].str;
        }

        return string.Empty;
    }

    int GetJSONIntValue(JSONObject _item, string _key)
    {
        if (_item[_key] != null)
        {
            // The numeric field is cast to int, dropping any fraction toward zero, so 12.9 becomes
            // 12.
            return (int)_item[_key].n;
        }

        return 0;
    }

    void SetTextOrSwitchElement(Transform _newsItem, string _element, int _value)
    {
        // Converts the number to text and reuses the string overload.
        SetTextOrSwitchElement(_newsItem, _element, _value.ToString());
    }

    void SetTextOrSwitchElement(Transform _newsItem, string _element, string _value)
    {
        // Looks up a child by name; if the child or its UILabel is missing, nothing changes.
        Transform _trans = _newsItem.FindChild(_element);

        UILabel _label = (_trans != null) ? _trans.GetComponent<UILabel>() : null;

        if (_label)
        {
            _label.text = _value;
        }
    }
}
