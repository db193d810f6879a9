/*
 * Adds one piece to the partial OrderService class, a JSON-RPC service that implements
 * IOrderService; this piece only declares a private string constant that the class's other partial
 * declarations can use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.DTOs.ExternalOperations.DTOs;
using Get.KioskData.DTOs.ExternalOperations.Interfaces;
using Get.KioskData.Menu;
using Get.KioskData.RmsDTOs.Config;
using Get.KioskData.RmsDTOs.Menu;
using Get.KioskData.Websocket.Messages.Menu;
using ObriRel.Front.Kiosk.Config;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.MainWindow;
using ObriRel.Front.Kiosk.Printing;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using RestApi.Dto.Authentication;
using RestApi.Utils.ContractResolvers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.DynamicSchema;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Transport.Services {
    public partial class OrderService : JsonRpcService, IOrderService {
        /// <summary>
        /// Private members are shared by every partial declaration of OrderService, so any part can
        /// refer to this constant. It is fixed at compile time, and editing its text changes every
        /// use in the class.
        /// </summary>
        private const string BasketContent = "basketContent";

    }
}
