/*
 * Builds the JSON body for creating a customer: CreateCustomerPosRequest wraps a CreateCustomerPos
 * under the "request" key, which serializes as phoneNumber, name and surname.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class CreateCustomerPosRequest
    {
        public CreateCustomerPosRequest(string phone, string name)
        {
            Request = new CreateCustomerPos(phone, name);
        }

        [JsonProperty("request")]
        public CreateCustomerPos Request { get; set; }
    }

    public class CreateCustomerPos
    {
        public CreateCustomerPos(string phone, string name)
        {
            Phone = phone;
            Name = name;
            // Surname is not taken from the arguments; it is always set to this fixed literal,
            // though the public setter can replace it later.
            SurName = "ФФФ";
        }

        [JsonProperty("phoneNumber")]
        public string Phone { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string SurName { get; set; }
    }
}
