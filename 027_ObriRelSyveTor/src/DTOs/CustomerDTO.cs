/*
 * Customer data for the loyalty service, mapped to camelCase JSON names.
 */
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    internal class CustomerDTO
    {
        private string _customerName;

        [JsonProperty("syveTorId")]
        public int SyveTorId { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName 
        {
            get
            {
                return _customerName;
            }
            set
            {
                // Null and empty input are both stored as an empty string, so a name that has been
                // set is never null. One that was never set still reads as null.
                if (string.IsNullOrEmpty(value))
                {
                    _customerName = string.Empty;
                    return;
                }
                _customerName = value;
            }
        }

        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }
    }
}
