/*
 * Declares a popup's contract: Prepare takes a parameter dictionary, Show and Close follow, and
 * events are named for the points before and after preparing, showing and closing. OnDismiss and
 * OnAction pair with the Dismiss and Action events, which carry PopupEventArgs.
 */
using System;
using System.Collections.Generic;


namespace DeltaDNA.Messaging 
{
    public interface IPopup
    {
        event EventHandler BeforePrepare;
        event EventHandler AfterPrepare;
        event EventHandler BeforeShow;
        event EventHandler BeforeClose;
        event EventHandler AfterClose;
        event EventHandler<PopupEventArgs> Dismiss;
        event EventHandler<PopupEventArgs> Action;

        void Prepare(Dictionary<string, object> parameters);
        void Show();
        void Close();
        void OnDismiss(PopupEventArgs e);
        void OnAction(PopupEventArgs e);
    }
}
