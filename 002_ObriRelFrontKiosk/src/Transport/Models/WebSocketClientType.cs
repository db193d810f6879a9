/*
 * Kinds of WebSocket peer; Unknown is the default value, zero.
 */
namespace ObriRel.Front.Kiosk.Transport.Models;

public enum WebSocketClientType
{
    Unknown,
    Kiosk,
    NotificationPlugin,
    SouchefMarkingPlugin
}
