/*
 * Loyalty limit that carries only a maximum sum, set in the constructor.
 */
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class Loyalty
    {
        [JsonProperty("maxSum", Required = Required.Default)]
        public int MaxSum;

        public Loyalty(int maxSum)
        {
            MaxSum = maxSum;
        }
    }
}
