using System;

/// <summary>
/// GET /cardsystem/gift_interval/&lt;playerId&gt;: the cards that the player is given at intervals,
/// {"cards":[…]}.
/// </summary>
internal sealed class HttpGetCardsGiftIntervalConstruct : NetworkRequest {
    internal HttpGetCardsGiftIntervalConstruct(string playerId, System.Action<string> callback = null, bool silent = false) {
        Endpoint = "/cardsystem/gift_interval/" + playerId;
        Parameters = null;
        Silent = silent;
        Callback += callback;
        Enqueue();
    }
    internal override int SendRequest() {
        return NetworkManager.Instance.BeginNetworkRequest(Endpoint, Parameters, new System.Action<string>(OnResponse), Silent, false, 0, false);
    }
    protected override void OnResponse(string response) {
        base.OnResponse(response);
        if ((object)Callback != null) {
            Callback.Invoke(response);
        }
    }
}
