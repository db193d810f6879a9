/*
 * Builds the JSON body for a nomenclature query in one organization from an optional start
 * revision.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class NomenclatureRequest : RequestSinglOrg
    {
        /// <summary>
        /// There is no null-ignoring attribute, so a null revision follows the serializer's null
        /// settings.
        /// </summary>
        [JsonProperty("startRevision")]
        public long? StartRevision;
        public NomenclatureRequest(Guid organizatioId, long? startRevision) : base(organizatioId)
        {
            StartRevision = startRevision;
        }
    }
}
