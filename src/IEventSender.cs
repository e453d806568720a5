/// <summary>
/// Contract to subscribe, unsubscribe, send events and purchases, and set user details.
/// </summary>
public interface IEventSender
{
    void Subscribe();
    void Unsubscribe();
    void Send(EMEvent _event);
    void SendIAP(EMEvent _purchaseEvent);
    void SetUser(string _ID, string _country, string _currencyCode);
}
