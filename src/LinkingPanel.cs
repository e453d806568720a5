/*
 * Fills the panel's header and info labels with localized linking text when the panel first starts
 * and each time it reopens.
 */
using UnityEngine;

public class LinkingPanel : SettingsPopupPanel
{
    public UILabel headerLabel;
    public UILabel linkingLabel;

    protected override void Start() {
        base.Start();

        this.UpdateText();
    }

    public override void OpenPanel()
    {
        base.OpenPanel();

        this.UpdateText();
    }

    void UpdateText()
    {
        // Each label is optional, and a missing reference is skipped.
        if (headerLabel)
            headerLabel.text = Language.Get("LINKING_TITLE", "Text");

        if (linkingLabel)
            linkingLabel.text = Language.Get("LINKING_INFO", "Text");
    }
}
