/*
 * Transport error kinds; ServerUnavailable is the default, zero value.
 */
namespace Get.IikoTransportApiClient.Enums;

public enum TransportErrorCode
{
    ServerUnavailable,
    Unknown
}
