/*
 * Operation status states; InProgress is zero, the default for unset values.
 */
namespace Get.IikoTransportApiClient.Responses.General.Operations;

public enum StatusState
{
    InProgress,
    Success,
    Error
}
