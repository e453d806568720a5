/*
 * Drives one category button in the building menu: its lock overlay, dimmed look, selected
 * highlight and badge count of available builds. Clicks are forwarded to the owning BuildingMenu.
 * Lock and selection state are read back from whether the _lock and _highlight objects are active.
 */
using UnityEngine;

public class BuildMenuCategory : MonoBehaviour
{
    public GameObject _lock;
    public GameObject _indicator;
    public UILabel    _indicatorLabel;
    public UISprite   _icon;
    public UILabel    _categoryLabel;
    public UISprite   _shine;

    public GameObject     _highlight;
    public BuildingMenu   _parentPanel;
    public eBuildingShopCategory _category = eBuildingShopCategory.NONE;

    public bool Locked
    {
        get { return NGUITools.GetActive(_lock); }
        set
        {
            // Locking dims the icon, label and shine to half alpha, and unlocking restores full
            // alpha. Missing parts are skipped.
            if (value)
            {
                if (_icon != null) _icon.alpha = 0.5f;
                if (_categoryLabel != null) _categoryLabel.alpha = 0.5f;
                if (_shine != null) _shine.alpha = 0.5f;
            }
            else
            {
                if (_icon != null) _icon.alpha = 1f;
                if (_categoryLabel != null) _categoryLabel.alpha = 1f;
                if (_shine != null) _shine.alpha = 1f;
            }
            NGUITools.SetActive(_lock, value);
        }
    }

    public bool Selected { get { return NGUITools.GetActive(_highlight); } }

    internal void SetBuildsAvailable(int counter)
    {
        // The badge shows only for a positive count, and 0 or less hides it.
        if (counter > 0)
        {
            NGUITools.SetActive(_indicator, true);
            if (_indicatorLabel != null)
                _indicatorLabel.text = "" + counter;
        }
        else
        {
            NGUITools.SetActive(_indicator, false);
        }
    }

    void OnClick()
    {
        // A click passes _category to SetExpectedCategory on the parent menu. Without a parent,
        // only an error is logged.
        if (_parentPanel != null)
        {
            _parentPanel.SetExpectedCategory(_category);
        }
        else
        {
            string log = "Unab le to find parent panel (SHOP), ITEMS not loaded";
            Debug.LogError(log);
        }
    }
}
