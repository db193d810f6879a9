namespace ObriRel.Front.Kiosk.Services.ExternalDataOperationService.Dtos.CheckMarkExternal
{
    /// <summary>
    /// IsAllowed is pinned to 0, so a default-initialised status reads as allowed to sell.
    /// </summary>
    public enum OnlineCodeCheckStatus
    {
        /// <summary>
        /// Разрешен к продаже
        /// </summary>
        IsAllowed = 0
    }
}
