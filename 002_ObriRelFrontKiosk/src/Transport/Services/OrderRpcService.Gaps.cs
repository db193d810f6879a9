using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Members of OrderRpcService its parts use and no part declares.
    /// </summary>
    public partial class OrderRpcService
    {
        public void Dispose()
        {
            _refreshActiveProductsTimer?.Dispose();
        }

    }
}
