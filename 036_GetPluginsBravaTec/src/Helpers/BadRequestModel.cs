namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// Records the method name and its serialized arguments for a request that failed.
    /// </summary>
    public class BadRequestModel
    {
        /// <summary>
        /// Инициализация экземпляра класса BadRequestModel
        /// </summary>
        /// <param name="methodName">Имя метода, в котором была попытка выполнения запроса</param>
        /// <param name="serializedIncomingMethodParameters">Сериализованные входные параметры метода</param>
        public BadRequestModel(string methodName, string serializedIncomingMethodParameters)
        {
            MethodName = methodName;
            SerializedIncomingMethodParameters = serializedIncomingMethodParameters;
        }

        /// <summary>
        /// Имя метода, в котором была попытка выполнения запроса
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Сериализованные входные параметры метода
        /// </summary>
        public string SerializedIncomingMethodParameters { get; set; }
    }
}
