/*
 * Holds one name/value pair of a payment's attributes, serialized as name and value.
 */
namespace Get.Plugins.BravaTec.DTOs
{
  using Newtonsoft.Json;

  public class PaymentAttribute
  {
    public PaymentAttribute()
    {
    }

    public PaymentAttribute(string name, string value)
    {
      this.Name = name;
      this.Value = value;
    }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
  }
}
