using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using ObriRel.Front.Kiosk.Socket.General;
using ObriRel.Front.Kiosk.Socket.SubmitBasket;
using ObriRel.Front.Kiosk.Transport.Services.Extensions;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Attributes.JetBrains;
using Throw = Resto.Front.Api.Helpers.Throw;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public partial class OrderService : JsonRpcService, IOrderService
    {
        #region NewApiKiosk


        #endregion
    }
}
