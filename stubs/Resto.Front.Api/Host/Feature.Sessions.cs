// Stand-in host (see README, stubs): the cafe session (opened and closed by the cashier; plugins hear
// CafeSessionOpening / CafeSessionClosing first and may refuse by throwing) and personal sessions.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    /// <summary>Cafe session notifications, delivered at once in each plugin's domain.</summary>
    public interface IHostSessionListener
    {
        void CafeSessionOpening();
        void CafeSessionClosing();
    }

    public partial class HostState
    {
        private readonly HashSet<Guid> _personalSessions = new HashSet<Guid>();
        public bool CafeSessionOpen { get; private set; }

        public void OpenCafeSession(Guid userId)
        {
            if (CafeSessionOpen) throw new InvalidOperationException("The cafe session is already open.");
            CallListeners<IHostSessionListener>(l => l.CafeSessionOpening());
            CafeSessionOpen = true;
            AddMessage("host", "cafe session opened", "front");
        }

        public void CloseCafeSession(Guid userId)
        {
            if (!CafeSessionOpen) throw new InvalidOperationException("The cafe session is not open.");
            CallListeners<IHostSessionListener>(l => l.CafeSessionClosing());
            CafeSessionOpen = false;
            AddMessage("host", "cafe session closed", "front");
        }

        /// <summary>True when the session was opened (closed) by this call.</summary>
        public bool OpenPersonalSession(Guid userId) { lock (_sync) return _personalSessions.Add(userId); }
        public bool ClosePersonalSession(Guid userId) { lock (_sync) return _personalSessions.Remove(userId); }
    }

    public partial class PluginDomain : IHostSessionListener
    {
        void IHostSessionListener.CafeSessionOpening() => _cafeSessionOpening.OnNext((new ReceiptPrinter(), ViewManager));
        void IHostSessionListener.CafeSessionClosing() => _cafeSessionClosing.OnNext((new ReceiptPrinter(), ViewManager));
    }

    internal partial class OperationService
    {
        bool IOperationService.IsAllCafeSessionsOpen() => State.CafeSessionOpen;
        bool IOperationService.IsAllCafeSessionsClosed() => !State.CafeSessionOpen;
        void IOperationService.OpenCafeSession(ICredentials credentials) => State.OpenCafeSession(credentials.UserId);
        void IOperationService.CloseCafeSession(ICredentials credentials) => State.CloseCafeSession(credentials.UserId);
        bool IOperationService.OpenPersonalSession(ICredentials credentials, IUser user) => State.OpenPersonalSession(user?.Id ?? credentials.UserId);
        bool IOperationService.ClosePersonalSession(ICredentials credentials, IUser user) => State.ClosePersonalSession(user?.Id ?? credentials.UserId);
    }
}
