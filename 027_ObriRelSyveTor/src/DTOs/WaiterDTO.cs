using Newtonsoft.Json;
using Resto.Front.Api.Data.Security;

namespace ObriRel.SyveTor.DTOs
{
	/// <summary>
	/// Структура данных официанта
	/// </summary>
	internal class WaiterDTO
	{
		/// <summary>
		/// Parameterless constructor lets Json.NET create the object when deserializing.
		/// </summary>
		internal WaiterDTO() { }

		internal WaiterDTO(IUser waiter)
		{
			// PosId is the front-end user id, not a loyalty-side identifier.
			PosId = waiter.Id;
			Name = waiter.Name;
		}
		/// <summary>
		/// ID кассового пользователя внутри Resto.Front API 
		/// </summary>
		[JsonProperty("posId")]
		public System.Guid PosId { get; set; }

		/// <summary>
		/// Имя кассового пользователя внутри Resto.Front API
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

	}
}
