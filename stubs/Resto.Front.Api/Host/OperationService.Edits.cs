// Stand-in host (see README, stubs): the operation service's one-call changes of an order (each opens an
// edit session, makes the change and submits it), and its clients and delivery orders.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    internal partial class OperationService
    {
        private void Change(ICredentials credentials, Action<EditSession> change)
        {
            var session = new EditSession();
            change(session);
            State.Submit(credentials?.UserId ?? Guid.Empty, session.Commands);
        }

        void IOperationService.AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials) => Change(credentials, s => s.AddOrderExternalData(key, value, isPublic, order));
        void IOperationService.AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials) => Change(credentials, s => s.AddOrderExternalData(key, item, order));
        void IOperationService.DeleteOrderExternalData(string key, IOrder order, ICredentials credentials) => Change(credentials, s => s.DeleteOrderExternalData(key, order));
        void IOperationService.AddClientToOrder(IOrder order, IClient client, ICredentials credentials) => Change(credentials, s => s.AddClientToOrder(client, order));
        void IOperationService.AddClientToOrder(ICredentials credentials, IOrder order, IClient client) => Change(credentials, s => s.AddClientToOrder(client, order));
        void IOperationService.RemoveOrderClient(IOrder order, IClient client, ICredentials credentials) => Change(credentials, s => s.RemoveOrderClient(client, order));
        void IOperationService.RemoveOrderClient(ICredentials credentials, IOrder order, IClient client) => Change(credentials, s => s.RemoveOrderClient(client, order));
        void IOperationService.ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItem item, IOrder order, ICredentials credentials) => Change(credentials, s => s.ChangeOrderCookingItemAmount(amount, item, order));
        void IOperationService.SetOrderType(IOrderType orderType, IOrder order, ICredentials credentials) => Change(credentials, s => s.SetOrderType(orderType, order));
        void IOperationService.ChangeOrderExternalNumber(string externalNumber, IOrder order, ICredentials credentials) => Change(credentials, s => s.ChangeOrderExternalNumber(externalNumber, order));
        void IOperationService.ChangeOrderOriginName(string originName, IOrder order, ICredentials credentials) => Change(credentials, s => s.ChangeOrderOriginName(originName, order));
        void IOperationService.AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials) => Change(credentials, s => s.AddDiscount(discountType, order));
        void IOperationService.AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order, ICredentials credentials) => Change(credentials, s => s.AddFlexibleSumDiscount(sum, discountType, order));
        void IOperationService.DeleteDiscount(IDiscountItem discountItem, IOrder order, ICredentials credentials) => Change(credentials, s => s.DeleteDiscount(discountItem, order));
        void IOperationService.DeleteDiscount(IDiscountType discountType, IOrder order, ICredentials credentials) => Change(credentials, s => s.DeleteDiscount(discountType, order));
        void IOperationService.ChangeSelectiveDiscount(IReadOnlyList<IOrderProductItem> selectedItems, IOrder order, IDiscountType discountType, ICredentials credentials)
            => Change(credentials, s => s.ChangeSelectiveDiscount(selectedItems, discountType, order));
        void IOperationService.ChangeSelectiveDiscount(IReadOnlyList<(Guid orderItemId, decimal discountSum)> discountSums, IOrder order, IDiscountType discountType, ICredentials credentials)
            => Change(credentials, s => s.ChangeSelectiveDiscount(discountSums, discountType, order));
        void IOperationService.ChangeOrderItemMarkingCode(string markingCode, IOrder order, IOrderProductItem item, ICredentials credentials) => Change(credentials, s => s.ChangeOrderItemMarkingCode(markingCode, order, item));
        void IOperationService.SkipScanningOrderItemMarkingCode(IOrder order, IOrderProductItem item, ICredentials credentials) => Change(credentials, s => s.ChangeOrderItemMarkingCode(null, order, item));
        /// <summary>
        /// A modifier's marking code cannot be changed in this stub: the call always throws
        /// NotSupportedException, unlike the Front API, which sets the code on the modifier item.
        /// </summary>
        void IOperationService.ChangeOrderModifierItemMarkingCode(string markingCode, IOrder order, IOrderModifierItem item, ICredentials credentials)
            => throw new NotSupportedException("stand-in host: ChangeOrderModifierItemMarkingCode");

        /// <summary>Printing goes to the host's console and messages.</summary>
        bool IOperationService.Print(Data.Print.IPrinterQueueRef printer, Data.Print.Document document, bool throwOnError)
        {
            // The throwOnError argument is ignored and true is returned every time. The Front API
            // instead sends the document to the given printer queue.
            State.AddMessage("print", document?.Markup?.ToString() ?? "", _domain.PluginName);
            return true;
        }

        // ---- delivery orders ----
        IDeliveryOrder IOperationService.GetDeliveryOrderById(Guid id) => ((IOperationService)this).TryGetDeliveryOrderById(id) ?? throw new EntityNotFoundException($"Delivery order {id} not found.");
        IDeliveryOrder IOperationService.TryGetDeliveryOrderById(Guid id) => State.TryGetOrder(id) as IDeliveryOrder;
        IReadOnlyList<IDeliveryOrder> IOperationService.GetDeliveryOrders(bool includeDeleted)
            => State.GetOrders().OfType<IDeliveryOrder>().Where(o => includeDeleted || o.Status != OrderStatus.Deleted).ToList();
        void IOperationService.ChangeDeliveryPhone(string phone, IDeliveryOrder deliveryOrder, ICredentials credentials)
            => Change(credentials, s => s.Commands.Add(new EditCommand { Kind = "DeliveryPhone", OrderId = deliveryOrder.Id, Value = phone }));
        void IOperationService.CancelNewDelivery(IDeliveryOrder deliveryOrder, IDeliveryCancelCause cause, string comment, ICredentials credentials)
            => Change(credentials, s => s.Commands.Add(new EditCommand { Kind = "DeliveryStatus", OrderId = deliveryOrder.Id, Amount = (int)DeliveryStatus.Cancelled, Comment = comment }));

        // ---- clients ----
        IClient IOperationService.CreateClient(Guid id, string name, IReadOnlyList<PhoneDto> phones, string cardNumber, DateTime? dateCreated, ICredentials credentials)
        {
            if (State.GetClients().Any(c => c.Id == id)) throw new EntityAlreadyInUseException($"Client {id} already exists.");
            return State.SaveClient(Clients.NewClient(id, name, phones, cardNumber, dateCreated));
        }

        private void ChangeClient(IClient client, Action<Client> change)
        {
            var stored = State.GetClients().FirstOrDefault(c => c.Id == client.Id) ?? throw new EntityNotFoundException($"Client {client.Id} not found.");
            change(stored);
            State.SaveClient(stored);
        }

        void IOperationService.ChangeClientCardNumber(string cardNumber, IClient client, ICredentials credentials) => ChangeClient(client, c => c.CardNumber = cardNumber);
        void IOperationService.ChangeClientEmails(IReadOnlyList<EmailDto> emails, IClient client, ICredentials credentials)
            => ChangeClient(client, c => c.EmailList = emails.Select(e => new Email { Value = e.EmailValue, IsMain = e.IsMain }).ToList());
        void IOperationService.ChangeClientIikoBizId(Guid? iikoBizId, IClient client, ICredentials credentials) => ChangeClient(client, c => c.IikoBizId = iikoBizId ?? Guid.Empty);
        void IOperationService.ChangeClientPhones(IReadOnlyList<PhoneDto> phones, IClient client, ICredentials credentials)
            => ChangeClient(client, c => c.PhoneList = phones.Select(p => new Phone { Value = p.PhoneValue, IsMain = p.IsMain }).ToList());
        void IOperationService.ChangeClientSurname(string surname, IClient client, ICredentials credentials) => ChangeClient(client, c => c.Surname = surname);

        IClient IOperationService.GetClientById(Guid id) => ((IOperationService)this).TryGetClientById(id) ?? throw new EntityNotFoundException($"Client {id} not found.");
        IClient IOperationService.TryGetClientById(Guid id) => State.GetClients().FirstOrDefault(c => c.Id == id);
        IClient IOperationService.TryGetClientByPhone(string phone, ICredentials credentials) => SearchClients(phone, SearchType.ExactMatch, ClientFields.Phone).FirstOrDefault();
        IClient IOperationService.TryGetClientByPhone(ICredentials credentials, string phone) => SearchClients(phone, SearchType.ExactMatch, ClientFields.Phone).FirstOrDefault();
        IReadOnlyList<IClient> IOperationService.SearchClients(string searchValue, ICredentials credentials, SearchType searchArea, ClientFields searchBy) => SearchClients(searchValue, searchArea, searchBy);
        IReadOnlyList<IClient> IOperationService.SearchClients(ICredentials credentials, string searchValue, SearchType searchArea, ClientFields searchBy) => SearchClients(searchValue, searchArea, searchBy);

        internal static string Digits(string value) => new string((value ?? "").Where(char.IsDigit).ToArray());

        private List<IClient> SearchClients(string value, SearchType type, ClientFields fields)
        {
            bool Match(string field, bool phone)
            {
                if (field == null || value == null) return false;
                var (a, b) = phone ? (Digits(field), Digits(value)) : (field.ToLowerInvariant(), value.ToLowerInvariant());
                return type == SearchType.ExactMatch ? a == b || phone && b.Length >= 10 && a.EndsWith(b.Substring(b.Length - 10)) : a.Contains(b);
            }
            return State.GetClients().Where(c =>
                    fields.HasFlag(ClientFields.Phone) && c.PhoneList.Any(p => Match(p.Value, true))
                    || fields.HasFlag(ClientFields.Name) && (Match(c.Name, false) || Match(c.Surname, false))
                    || (fields.HasFlag(ClientFields.Card) || fields.HasFlag(ClientFields.MagneticCard)) && Match(c.CardNumber, false)
                    || fields.HasFlag(ClientFields.Email) && c.EmailList.Any(e => Match(e.Value, false)))
                .Cast<IClient>().ToList();
        }
    }
}
