/*
 * HTTP verbs that the client maps to HttpMethod values.
 */
namespace Get.Component.ApiClientWithQueueComponent.Enums
{
    public enum MethodTypes
    {
        GET,
        POST,
        PUT,
        DELETE,
        PATCH
    }
}
