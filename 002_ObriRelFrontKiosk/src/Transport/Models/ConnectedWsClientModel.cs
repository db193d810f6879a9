/*
 * Holds the state of one connected WebSocket client. The first constructor records a live
 * connection with its socket context, IP, client type, per-client semaphore and terminal id. The
 * second holds only a kiosk id and name and leaves those connection members null or default. Other
 * members start unset and are filled through the setter methods.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using Get.KioskData.Enums;

namespace ObriRel.Front.Kiosk.Transport.Models
{
	public class ConnectedWsClientModel
	{
		public ConnectedWsClientModel(
			HttpListenerWebSocketContext webSocketContext,
			string clientIp,
			WebSocketClientType clientType,
			SemaphoreSlim clientSemaphoreSlim,
			Guid? terminalId)
		{
			IP = clientIp;
			WebSocketContext = webSocketContext;
			ClientType = clientType;
			ClientSemaphoreSlim = clientSemaphoreSlim;
			TerminalId = terminalId;
		}

		public ConnectedWsClientModel(Guid sstId, string name)
		{
			KioskId = sstId;
			KioskName = name;
		}

		public HttpListenerWebSocketContext WebSocketContext { get; }

		public SemaphoreSlim ClientSemaphoreSlim { get; }

		public MarkingSupportType KioskMarkingSupportType { get; private set; }

		public WebSocketClientType ClientType { get; private set; }
		public string IP { get; }

		public Guid? TerminalId { get; private set; }

		public bool IsDisabled { get; private set; }

		public string? UserSessionId { get; private set; }

		public Guid? KioskId { get; private set; }

		public string? KioskName { get; private set; }

		public void SetIsDisable(bool isDisabled)
		{
			IsDisabled = isDisabled;
		}

		public void SetUserSessionId(string userSessionId)
		{
			UserSessionId = userSessionId;
		}

		/// <summary>
		/// Returns the same instance so the call can be chained after construction or lookup.
		/// </summary>
		public ConnectedWsClientModel SetKioskInfo(Guid sstId, string name)
		{
			KioskId = sstId;
			KioskName = name;
			return this;
		}

		/// <summary>
		/// Stores the given id in TerminalId; null clears it.
		/// </summary>
		public void SetConfigId(Guid? configId)
		{
			TerminalId = configId;
		}

		public void SetClientType(WebSocketClientType clientType)
		{
			ClientType = clientType;
		}

		public void SetMarkingSupportType(MarkingSupportType markingSupportType)
		{
			KioskMarkingSupportType = markingSupportType;
		}
	}
}
