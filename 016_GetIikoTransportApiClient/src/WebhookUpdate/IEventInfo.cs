namespace Get.IikoTransportApiClient.WebhookUpdate
{
    // Written for the build: marker of the event payloads UpdateEventConverter puts into UpdateEvent.EventInfo.
    public interface IEventInfo
    {
    }
}
