/*
 * Declares two private string constants on OrderService, a JSON-RPC service class that derives
 * from JsonRpcService and implements IOrderService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using ObriRel.Front.Kiosk.PaymentController;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Get.Component.KioskExternalOperations;
using System.Xml.Linq;
using ObriRel.Front.Kiosk.Models;
using Get.KioskData.TransactionController.Complete;
using Get.KioskData.TransactionController;
using Get.KioskData.TransactionController.Molpay;
using Get.KioskData.Payments.TinkoffAcquiring;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Get.KioskData.EventType;
using System.IO.Pipes;
using Order = AustinHarris.JsonRpc.Order;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.PaymentController.Molpay;
using Get.KioskData.Payments.Sbp;

namespace ObriRel.Front.Kiosk.Transport.Services
{
	/// <summary>
	/// <see cref="IOrderService"/>
	/// </summary>
	public partial class OrderService : JsonRpcService, IOrderService
	{

		#region Constants

		/// <summary>
		/// Because it is a private const, only OrderService code can see it, and the compiler
		/// substitutes this literal wherever the constant is used.
		/// </summary>
		private const string BasketContent = "basketContent";
		/// <summary>
		/// The same scope and compile-time substitution apply, so editing this literal changes the
		/// text at every place the constant appears.
		/// </summary>
		private const string AutoAddingDishes = "autoAddingDishes";

		#endregion
		

	}
}
