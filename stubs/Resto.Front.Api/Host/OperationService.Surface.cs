// Stand-in host (see README, stubs): the rest of the operation service. Reads of host data are real;
// what the stand-in does not do yet says so with NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    internal partial class OperationService
    {
        // callbacks the plugin hands over stay in its own domain; the host presses them later
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();

        private IDisposable Keep<T>(List<T> list, T item)
        {
            lock (list) list.Add(item);
            return new Disposable(() => { lock (list) list.Remove(item); });
        }

        // the host data holds no roles: every known user holds every permission
        bool IOperationService.CheckPermissions(IUser user, IEnumerable<string> permissionCodes) => Data.Users.Any(u => u.Id == user.Id);
        IReadOnlyList<IProduct> IOperationService.GetAllProducts() => State.Data.Products;
        IReadOnlyList<IProductGroup> IOperationService.GetChildGroupsByProductGroup(IProductGroup productGroup) => State.Data.Groups.Where(g => g.ParentId == productGroup.Id).ToList();
        IReadOnlyList<IProduct> IOperationService.GetChildProductsByProductGroup(IProductGroup productGroup) => State.Data.Products.Where(p => p.GroupId == productGroup.Id).ToList();
        IReadOnlyList<IGroupModifier> IOperationService.GetCommonGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetCommonGroupModifiers");
        IReadOnlyList<ISimpleModifier> IOperationService.GetCommonSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetCommonSimpleModifiers");
        /// <summary>
        /// Both credential calls give the first user of the host data rather than a signed-in user,
        /// and First throws InvalidOperationException if the host data holds no users.
        /// </summary>
        ICredentials IOperationService.GetCredentials() => new Credentials { UserId = State.Data.Users.First().Id };
        ICredentials IOperationService.GetDefaultCredentials() => new Credentials { UserId = State.Data.Users.First().Id };
        IReadOnlyList<IDeliveryCancelCause> IOperationService.GetDeliveryCancelCauses() => throw new NotSupportedException("stand-in host: GetDeliveryCancelCauses");
        IReadOnlyList<IProductSize> IOperationService.GetDisabledSizesByProduct(IProduct product) => new List<IProductSize>(); // the host data disables no size
        Data.DataTransferObjects.HierarchicalMenu IOperationService.GetHierarchicalMenu() => new Data.DataTransferObjects.HierarchicalMenu(State.Data.Groups, State.Data.Products);
        /// <summary>
        /// A fresh DeliverySettings with its default values; nothing is read from the host data.
        /// </summary>
        IDeliverySettings IOperationService.GetHostDeliverySettings() => new DeliverySettings();
        // one menu: every section of every terminal group sells every product
        IReadOnlyList<IRestaurantSection> IOperationService.GetIncludedInMenuSectionsByProduct(IProduct product) => Data.Sections.ToList();
        IProductGroup IOperationService.GetProductGroupById(Guid id) => State.Data.Groups.FirstOrDefault(g => g.Id == id) ?? throw new Exceptions.EntityNotFoundException($"Product group {id} not found.");
        IReadOnlyList<IProductGroup> IOperationService.GetProductGroups() => State.Data.Groups;
        IReadOnlyList<IProductSize> IOperationService.GetProductScaleSizes(IProductScale scale) => scale?.Sizes ?? new List<IProductSize>();
        Dictionary<IProduct, decimal> IOperationService.GetProductsRemainingAmounts() => RemainingAmounts();
        IReadOnlyList<IGroupModifier> IOperationService.GetSplittableGroupModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetSplittableGroupModifiers");
        IReadOnlyList<ISimpleModifier> IOperationService.GetSplittableSimpleModifiers(ICompoundItemTemplate template, IPriceCategory priceCategory) => throw new NotSupportedException("stand-in host: GetSplittableSimpleModifiers");
        Dictionary<ProductAndSize, decimal> IOperationService.GetStopListProductsRemainingAmounts() => StopListRemainingAmounts();
        IUser IOperationService.GetUser(ICredentials credentials) => Data.TryGetUser(credentials.UserId) ?? throw new Exceptions.EntityNotFoundException($"User {credentials.UserId} not found.");
        IReadOnlyList<IUser> IOperationService.GetUsers() => State.Data.Users;
        void IOperationService.MarkOrderAsTab(string tabName, IOrder order, ICredentials credentials) => throw new NotSupportedException("stand-in host: MarkOrderAsTab");
        /// <summary>
        /// The list of items is ignored in this stub: only the order's id and the credentials' user
        /// id reach the host, so the service cheque is printed for the order as a whole.
        /// </summary>
        void IOperationService.PrintOrderItems(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials) => State.PrintServiceCheque(credentials.UserId, order.Id);
        IDisposable IOperationService.RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => Keep(ChequeTaskProcessors, chequeTaskProcessor);
        void IOperationService.SetDeliveryCustomerAuthorizedInIikoBiz(IDeliveryOrder deliveryOrder, ICredentials credentials) => throw new NotSupportedException("stand-in host: SetDeliveryCustomerAuthorizedInIikoBiz");
        void IOperationService.StartProductsCooking(IOrder order, IReadOnlyList<IOrderCookingItem> items, ICredentials credentials) => throw new NotSupportedException("stand-in host: StartProductsCooking");
        IReadOnlyList<IProductSize> IOperationService.TryGetDisabledSizesByProduct(IProduct product) => new List<IProductSize>(); // the host data disables no size
        IMarketingSource IOperationService.TryGetMarketingSourceById(Guid id) => throw new NotSupportedException("stand-in host: TryGetMarketingSourceById");
        string IOperationService.TryGetOrderExternalDataByKey(IOrder order, string key) => order.TryGetOrderExternalDataByKey(key);
        IProductGroup IOperationService.TryGetParentByProduct(IProduct product) => State.Data.Products.FirstOrDefault(p => p.Id == product.Id)?.Group;
        IProductGroup IOperationService.TryGetParentByProductGroup(IProductGroup productGroup) => State.Data.Groups.FirstOrDefault(g => g.Id == productGroup.Id)?.ParentGroup;
        IProductGroup IOperationService.TryGetProductGroupById(Guid id) => State.Data.Groups.FirstOrDefault(g => g.Id == id);
        byte[] IOperationService.TryGetProductGroupMenuImage(IProductGroup productGroup) => throw new NotSupportedException("stand-in host: TryGetProductGroupMenuImage");
        byte[] IOperationService.TryGetProductMenuImage(IProduct product) => throw new NotSupportedException("stand-in host: TryGetProductMenuImage");
        IProductSize IOperationService.TryGetProductSizeById(Guid id) => State.Data.Products.Where(p => p.ScaleInfo != null).SelectMany(p => p.ScaleInfo.SizeList).FirstOrDefault(s => s.Id == id);
    }
}
