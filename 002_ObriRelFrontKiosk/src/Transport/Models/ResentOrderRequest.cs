/*
 * Request body for resending an order, mapping the camelCase JSON keys userSession, payments,
 * basketContent and orderParams onto typed properties through Newtonsoft.Json.
 */
using System.Collections.Generic;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Transport.Services;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Transport.Models
{
	public class ResentOrderRequest
	{
		[JsonProperty("userSession")] 
		public string? UserSession { get; set; }
		
		[JsonProperty("payments")]
		public List<OrderRpcService.Payment> Payments { get; set; }

		[JsonProperty("basketContent")]
		public BasketContent? BasketContent { get; set; }
		
		[JsonProperty("orderParams")]
		public OrderParams OrderParams { get; set; }
	}
}
