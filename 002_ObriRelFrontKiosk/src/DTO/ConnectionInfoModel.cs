/*
 * Holds one kiosk connection: id and name are fixed at construction, while the disabled flag and
 * user session id change only through their setter methods, starting as false and null.
 */
using System;

namespace ObriRel.Front.Kiosk.DTO
{
    public class ConnectionInfoModel
    {
        public ConnectionInfoModel(Guid sstId, string name)
        {
            KioskId = sstId;
            KioskName = name;
        }

        public Guid KioskId { get; }
        public string KioskName { get; }
        public bool IsDisabled { get; private set; }
        public string UserSessionId { get; private set; }

        public void SetIsDisable(bool isDisabled)
        {
            this.IsDisabled = isDisabled;
        }

        public void SetUserSessionId(string userSessionId) 
        {
            UserSessionId = userSessionId;
        }
    }
}
