/*
 * JSON-RPC directory: looks up a dish by barcode, lists active products, groups and payment types,
 * returns the kiosk menu, and fetches an image by id.
 */
using System;
using System.Collections.Generic;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Services;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface IDirectoryService : IJsonRpcService
    {
        GetDishResult GetDish(string barcode);

        IReadOnlyList<IProduct> GetActiveProducts();

        IReadOnlyList<IProductGroup> GetProductGroups();

        IEnumerable<IPaymentType> GetPaymentTypes();

        SSTMenu GetDirectory();

        object GetImageById(Guid imageId);
    }
}
