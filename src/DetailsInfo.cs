/*
 * Fills one row of a details panel: an icon, a name and a stack of value and bonus labels. The
 * first AddValue writes into the first value and bonus labels. Each later call clones those labels
 * and shifts the copies down by 45 units for every value already shown. Any non-empty bonus turns
 * the background to the bonus colour. Reset sets the offset back to zero, so the next value reuses
 * the first labels.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class DetailsInfo : MonoBehaviour
{
    public UISprite _icon;
    public UISprite _background;
    public UILabel _infoName;
    public List<UILabel> _infoValue;
    public List<UILabel> _infoBonus;

    private float currentPagging = 0.0f;
    private float pagging = 45.0f;

    /// <summary>
    /// Shared by every instance and cleared before each use, so it builds only one bonus string at
    /// a time.
    /// </summary>
    private static readonly StringBuilder _sb = new StringBuilder();

    public Color32 bonusColor = new Color32(77, 169, 60, 255);
    public Color32 originalColor = new Color32(47, 61, 68, 255);

    private void Awake()
    {
        if (_background) _background.color = originalColor;
    }

    public void SetIcon(string name)
    {
        if (_icon)
        {
            var empty = string.IsNullOrEmpty(name);
            // Toggles only when the state is wrong: the icon is hidden when the name is empty and
            // shown otherwise.
            if (NGUITools.GetActive(_icon) == empty)
                NGUITools.SetActive(_icon.cachedGameObject, !empty);
            _icon.spriteName = name;
        }
    }

    public void AddValue(int val, int bonus)
    {
        if (bonus != 0)
        {
            _sb.Length = 0;
            if (bonus > 0)
                _sb.Append('+');
            _sb.AppendNumber(bonus);
            AddValue(val.ToString(), _sb.ToString());
        }
        else
        {
            AddValue(val.ToString(), null);
        }
    }

    public void AddValue(float val, float bonus)
    {
        string bonusstr = null;
        if (bonus != 0)
            bonusstr = bonus > 0
                ? ("+" + bonus)
                : bonus.ToString();
        AddValue(val.ToString(), bonusstr);
    }

    public void Reset()
    {
        currentPagging = 0;
        if (_background)
            _background.color = originalColor;
    }

    public void AddValue(string val, string bonus = null)
    {
        UILabel valLabel = null, bonusLabel = null;
        // A zero offset means nothing has been added since Awake or Reset.
        if (Mathf.Approximately(currentPagging, 0.0f))
        {
            // first value, use as it is
            valLabel = _infoValue[0];
            bonusLabel = _infoBonus[0];
        }
        else
        {
            // we need to clone existing values
            var valLabelGo = GameObject.Instantiate(_infoValue[0].gameObject);
            valLabelGo.transform.SetParent(_infoValue[0].gameObject.transform.parent, false);
            // On the second value the offset is 45, so the copies sit 45 units below the originals
            // and the offset then becomes 90.
            valLabelGo.transform.localPosition += Vector3.down * currentPagging;
            valLabel = valLabelGo.GetComponent<UILabel>();

            var bonusLabelGo = GameObject.Instantiate(_infoBonus[0].gameObject);
            bonusLabelGo.transform.SetParent(_infoBonus[0].gameObject.transform.parent, false);
            bonusLabelGo.transform.localPosition += Vector3.down * currentPagging;
            bonusLabel = bonusLabelGo.GetComponent<UILabel>();

            bonusLabel.SetAnchor(valLabelGo);
        }

        valLabel.text = val;
        bool hasbonus = !string.IsNullOrEmpty(bonus);
        bonusLabel.text = !hasbonus
            ? string.Empty
            : bonus;
        currentPagging += pagging;
        if (_background)
        {
            if (hasbonus)
            {
                _background.color = bonusColor;
            }
        }
    }

    public float GetExtraPagging()
    {
        // Height added beyond the first row: 45 after two values, 0 after one, and -45 before any.
        return currentPagging - pagging;
    }
}
