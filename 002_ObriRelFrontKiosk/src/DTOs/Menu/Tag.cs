/*
 * Holds a tag reference by Guid together with its display order, serialized as "id" and "order".
 */
using System;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    public class Tag
    {
        public Tag(Guid id, int order)
        {
            Id = id;
            Order = order;
        }

        #region [ properties ]

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        #endregion
    }
}
