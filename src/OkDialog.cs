/*
 * A single-button message dialog. The setters fill the title, body and button labels and skip any
 * label that is not assigned. OK and Close each clear the GUI manager's open-dialog flag, raise
 * their own event with the dialog, then destroy the dialog's GameObject.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class OkDialog : MonoBehaviour {
    public UILabel titleTextLabel; 
    public UILabel textLabel; 
    public UILabel buttonLabel;

    /// <summary>
    /// Raised from OkClicked, and the close event from CloseClicked, before the dialog is
    /// destroyed.
    /// </summary>
    public event Action<OkDialog> OnOkClicked;
    public event Action<OkDialog> OnCloseClicked;



    public void SetTitleText(string i_titleText) {
        if (titleTextLabel) {
            titleTextLabel.text = i_titleText;
        }
    }

    public void SetText(string i_OrderText) {
        if (textLabel) {
            textLabel.text = i_OrderText;
        }
    }

    public void SetButtonText(string i_buttonText) {
        if (buttonLabel) {
            buttonLabel.text = i_buttonText;
        }
    }

    public void SetMaxLines(int maxLines) {
        if (textLabel) {
            textLabel.maxLineCount = maxLines;
        }
    }

    public void OkClicked() {

        if (GUIManager.Instance) {
            GUIManager.Instance.dialogOpen = false;
        }

        if (OnOkClicked != null) {
            OnOkClicked(this);
        }

        Destroy(this.gameObject);
    }

    public void CloseClicked() {

        if (GUIManager.Instance) {
            GUIManager.Instance.dialogOpen = false;
        }

        if (OnCloseClicked != null) {
            OnCloseClicked(this);
        }

        Destroy(this.gameObject);
    }

}
