/*
 * Wraps the transport API client for the loyalty calls, always passing the organization id read
 * from settings. The constructor builds one client from the stored key, base URL and timeout. The
 * customer and balance methods catch every exception and hand back null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Get.IikoTransportApiClient;
using Get.IikoTransportApiClient.DTOs.Request;
using Get.IikoTransportApiClient.DTOs.Response.Organizations;
using Get.IikoTransportApiClient.Responses.LoyaltyAndDiscounts.Customers;

namespace ObriRel.BizLoyalty
{
    public class ApiClientService
    {
        /// <summary>
        /// Read once at type initialization and shared by all instances. Plugin startup stops if
        /// this id is not among the organizations that GetOrganizations returns.
        /// </summary>
        public static readonly Guid OrganizationId = Properties.Settings.Default.OrganizationId;
        private static bool _logging = Properties.Settings.Default.FullLogging;

        public TransportApiClient transportApiClient;
        private string _apiKey;

        public ApiClientService()
        {
            _apiKey = Properties.Settings.Default.ApiKey;
            // RequestTimeOut counts whole minutes, so a setting of 1 gives each transport call a
            // one-minute timeout.
            transportApiClient = new TransportApiClient(_apiKey, Properties.Settings.Default.TransportApiUrl, TimeSpan.FromMinutes(Properties.Settings.Default.RequestTimeOut));
        }

        public async Task<List<Organization>> GetOrganizations()
        {
            // Unlike the methods below, this has no catch, so a failed request faults the returned
            // task.
            return await transportApiClient.GetOrganizations(null, true, false, null);
        }

        /// <summary>
        /// Достаем информацию по гостю
        /// </summary>
        /// <param name="identifier">Номер телефона или карты</param>
        /// <param name="type">Тип</param>
        /// <returns></returns>
        public async Task<CustomerInfoResponse> GetCustomerInfo(string identifier, string type)
        {

            // Any exception yields null, so null only means no customer information was obtained,
            // whatever the cause.
            try
            {
                return await transportApiClient.GetCustomerInfo(OrganizationId, type, identifier);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Добавляем сумму на кошелек гостя
        /// </summary>
        /// <param name="customerInfoId"></param>
        /// <param name="customerWalletId"></param>
        /// <param name="sum">Сумма пополнения</param>
        /// <returns></returns>
        public async Task<bool> RefillBalance(string customerInfoId, string customerWalletId, decimal sum, string comment)
        {
            // False comes both from the client's own result and from any exception, so it does not
            // tell which happened. WithdrawBalance behaves the same way.
            try
            {
                return await transportApiClient.RefillBalance(OrganizationId, customerInfoId, customerWalletId, sum, comment);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Списываем сумму с кошелька гостя
        /// </summary>
        /// <param name="customerInfoId"></param>
        /// <param name="customerWalletId"></param>
        /// <param name="sum">Сумма списания</param>
        /// <returns></returns>
        public async Task<bool> WithdrawBalance(string customerInfoId, string customerWalletId, decimal sum, string comment)
        {
            try
            {
                return await transportApiClient.WithdrawBalance(OrganizationId, customerInfoId, customerWalletId, sum, comment);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetInnerException(Exception ex)
        {
            return ex.InnerException != null ? GetInnerException(ex.InnerException) : ex.Message;
        }
    }
}
