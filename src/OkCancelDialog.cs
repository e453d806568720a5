/*
 * A two-button confirmation dialog. Callers fill the labels through the setters, each of which
 * skips a label that is not assigned, and subscribe to the OK or Cancel event. Either click
 * handler clears the GUI manager's open-dialog flag, raises its event with the dialog as argument
 * and then destroys the dialog's GameObject, so each dialog delivers a single answer.
 */
using System;
using UnityEngine;

public class OkCancelDialog : MonoBehaviour {

    public UILabel titleTextLabel; 
    public UILabel contentTextLabel; 
    public UILabel OKButtonLabel;
    public UILabel CancelButtonLabel;
    public event Action<OkCancelDialog> OnOkClicked;
    public event Action<OkCancelDialog> OnCancelClicked;

    public void SetTitleText(string i_titleText) {
        if (titleTextLabel) {
            titleTextLabel.text = i_titleText;
        }
    }

    public void SetContentText(string i_OrderText) {
        if (contentTextLabel) {
            contentTextLabel.text = i_OrderText;
        }
    }

    public void SetButtonTexts(string i_okText, string i_cancelText) {
        if (OKButtonLabel) {
            OKButtonLabel.text = i_okText;
        }

        if (CancelButtonLabel) {
            CancelButtonLabel.text = i_cancelText;
        }
    }

    public void SetMaxLines(int maxLines) {
        if (contentTextLabel) {
            contentTextLabel.maxLineCount = maxLines;
        }
    }

    /// <summary>
    /// Listeners run before Destroy is called, so they can still read the dialog's labels.
    /// </summary>
    public void OkClicked() {

        if (GUIManager.Instance) {
            GUIManager.Instance.dialogOpen = false;
        }

        if (OnOkClicked != null) {
            OnOkClicked(this);
        }

        Destroy(this.gameObject);
    }

    public void CancelClicked() {

        if (GUIManager.Instance) {
            GUIManager.Instance.dialogOpen = false;
        }

        if (OnCancelClicked != null) {
            OnCancelClicked(this);
        }

        Destroy(this.gameObject);
    }

}
