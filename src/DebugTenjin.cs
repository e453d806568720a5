using UnityEngine;

public class DebugTenjin : BaseTenjin {
    public override void Connect() {

    }

    public override void Init(string apiKey) {
        ApiKey = apiKey;
    }

    public override void SendEvent(string eventName) {

    }

    public override void SendEvent(string eventName, string eventData) {

    }

    public override void Transaction(string coreTransName, string coreTransData, int coreTransQuantity, double coreTransAmount) {

    }
}
