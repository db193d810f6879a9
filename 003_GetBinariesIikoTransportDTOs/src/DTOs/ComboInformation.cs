/*
 * Describes the combo an order item belongs to. When serialized, any null group id is left out.
 * The copy constructor rebuilds this link from an item read back from an existing order, and
 * OrderItem uses it when it turns such items into a creation request.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ComboInformation
    {
        [JsonProperty("comboId")]
        public Guid ComboId { get; set; }
        [JsonProperty("comboSourceId")]
        public Guid ComboSourceId { get; set; }
        [JsonProperty("comboGroupId")]
        public Guid? ComboGroupId { get; set; }
        [JsonProperty("groupId")]
        public Guid? GroupId { get; set; }

        public ComboInformation()
        {

        }

        public ComboInformation(Guid comboId, Guid comboSourceId, Guid comboGroupId)
        {
            ComboId = comboId;
            ComboSourceId = comboSourceId;
            ComboGroupId = comboGroupId;
        }

        /// <summary>
        /// Copies both combo ids and puts the source's GroupId into ComboGroupId. GroupId is set to
        /// null, so only comboGroupId appears in the serialized output.
        /// </summary>
        public ComboInformation(ComboInformation comboInformation)
        {
            ComboId = comboInformation.ComboId;
            ComboSourceId = comboInformation.ComboSourceId;
            ComboGroupId = comboInformation.GroupId;
            GroupId = null;
        }
    }
}
