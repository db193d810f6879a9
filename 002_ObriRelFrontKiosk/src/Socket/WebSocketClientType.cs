/*
 * Kinds of client that can connect over the web socket.
 */
namespace ObriRel.Front.Kiosk.Socket
{
    public enum WebSocketClientType
    {
        Unknown,
        Kiosk,
        NotificationPlugin,
        SouchefMarkingPlugin,
    }
}
