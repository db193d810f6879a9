/*
 * Builds the block printed above a cash cheque from customer data and an employee id stored in the
 * order's external data. Without customer data the returned extensions stay empty. Otherwise a
 * separator line, then the customer's first name, last name and id, and the employee id if
 * present, are added as left/right pairs. Exceptions are logged and rethrown.
 */
using System;
using System.Xml.Linq;
using Get.Plugins.BravaTec.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Get.Plugins.BravaTec.Helpers
{
    public static class PrintHelper
    {
        public static ShortenedChequeExtensions OnCashChequePrinting(Guid orderId)
        {
            try
            {
                var order = PluginContext.Operations.GetOrderById(orderId);

                var customerInfo = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Capillary");

                var employeeId = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Employee");

                var chequeData = new ShortenedChequeExtensions();

                if (string.IsNullOrEmpty(customerInfo))
                {
                    return chequeData;
                }

                // The stored text must be JSON for CustomerInfo; bad JSON throws and ends in the
                // catch below.
                var customer = JsonConvert.DeserializeObject<CustomerInfo>(customerInfo);

                var document = new XElement("doc");
                document.Add(new XElement("line"));
                document.Add(new XElement("f1", new XElement("pair",
                    new XAttribute("left", "Customer firstname"), new XAttribute("right", (object)customer.CustomerFirstName ?? string.Empty))));
                document.Add(new XElement("f1", new XElement("pair",
                    new XAttribute("left", "Customer lastname"), new XAttribute("right", (object)customer.CustomerLastName ?? string.Empty))));
                document.Add(new XElement("f1", new XElement("pair",
                    new XAttribute("left", "Customer ID"), new XAttribute("right", (object)customer.CustomerId ?? string.Empty))));

                // Because of the early return above, the employee line only appears when customer
                // data is also present.
                if (!string.IsNullOrEmpty(employeeId))
                {
                    document.Add(new XElement("f1", new XElement("pair",
                        new XAttribute("left", "Employee ID"), new XAttribute("right", employeeId))));
                }

                chequeData.BeforeCheque = document;
                return chequeData;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got exception in OnCashChequePrinting", ex);
                throw;
            }
        }
    }
}
