/*
 * Declares an internal class with no members, so it carries no data.
 */
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    internal class OrderResponseDTO
    {

    }
}
