/*
 * Turns popup button events into deferred actions. HandlePopupEvent reads the event's type and
 * value, builds one closure for the matching case and appends it to PendingActions instead of
 * running it. The closures read Popup only when they are invoked, so Popup must be set by then.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using UnityEngine;




internal class PopupController : UnityEngine.MonoBehaviour {
    protected DeltaDNA.Messaging.IPopup Popup;
    protected int PopupDepth;
    protected System.Collections.Generic.List<System.Action> PendingActions = new System.Collections.Generic.List<System.Action>();

    /// <summary>
    /// Queues a placeholder that does nothing, the same as a "none" event.
    /// </summary>
    protected void QueuePendingNoOp() {
        PendingActions.Add(() => { });
    }

    protected void HandlePopupEvent(System.Collections.Generic.Dictionary<string, object> action, string id) {
        object value;
        // A missing value is left as null; a type or value that is not a string throws at the
        // casts below.
        action.TryGetValue("value", out value);
        object type;
        // An event without a type queues nothing.
        if (action.TryGetValue("type", out type)) {
            DeltaDNA.Messaging.PopupEventArgs eventArgs = new DeltaDNA.Messaging.PopupEventArgs(id, (string)type, (string)value);
            switch ((string)type) {
            case "none":
                PendingActions.Add(() => { });
                break;
            case "action":
                PendingActions.Add(() => {
                    // An action with no value only closes the popup. A link always reports the
                    // action, but opens a URL only when a value is present.
                    if (value != null) {
                        Popup.OnAction(eventArgs);
                    }
                    Popup.Close();
                });
                break;
            case "link":
                PendingActions.Add(() => {
                    Popup.OnAction(eventArgs);
                    if (value != null) {
                        UnityEngine.Application.OpenURL((string)value);
                    }
                    Popup.Close();
                });
                break;
            default:
                PendingActions.Add(() => {
                    Popup.OnDismiss(eventArgs);
                    Popup.Close();
                });
                break;
            }
        }
    }
}
