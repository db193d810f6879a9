namespace Get.Component.ApiClientWithQueueComponent.Enums
{
    public enum ConvertTypes
    {
        /// <summary>
        /// Valid only for responses: reading returns the default value, while sending or
        /// serializing with it throws.
        /// </summary>
        None,

        /// <summary>
        /// JsonConvert.DeserializeObject()
        /// </summary>
        JSON,

        /// <summary>
        /// .DeserializeObject()
        /// </summary>
        XML,
    }
}
