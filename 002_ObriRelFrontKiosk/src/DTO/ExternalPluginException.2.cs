/*
 * Defines a serializable exception for external plugin failures. It has the standard constructors,
 * a ToString that prepends one level of inner-exception detail, and helpers that store and read
 * named values in the exception's Data dictionary.
 */
namespace ObriRel.Front.Kiosk.DTO
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Исключения внешнего плагина
    /// </summary>
    [Serializable]
    public class ExternalPluginException : Exception
    {
        /// <inheritdoc />
        public ExternalPluginException()
        {
        }
        
        /// <inheritdoc />
        public ExternalPluginException(string message) : base(message)
        {
        }
        
        /// <inheritdoc />
        public ExternalPluginException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected ExternalPluginException(
            SerializationInfo info,
            StreamingContext   context)
            : base(info, context)
        { }

        /// <summary>
        /// Возвращает строку внешнего внешнего плагина
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds text such as "ExternalPluginException: timeout StackTrace: ..." from the
            // runtime type, so subclasses report their own name.
            string stringerException = $"{this.GetType().Name}" +
                                       $": {this.Message}" +
                                       $" StackTrace: {this.StackTrace}";

            // Only the direct inner exception is prefixed; exceptions nested deeper are not
            // walked.
            if (this.InnerException != null)
                stringerException = $"{this.InnerException.GetType().Name}" +
                                    $": {this.InnerException.Message}" +
                                    $"    StackTrace: {this.StackTrace}" +
                                    $" {stringerException}";

            return stringerException;
        }

        /// <summary>
        /// Добавляет кастомные данные в Json.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddData(string name, object value)
        {
            // The non-generic IDictionary Add throws on a name already present or a null name, so
            // each name can be added once.
            this.Data.Add(name, value);
        }
        
        /// <summary>
        /// Получает кастомные данные из Json.
        /// </summary>
        /// <param name="name"></param>
        public object GetData(string name)
        {
            // A name that was never added yields null here rather than throwing.
            return this.Data[name];
        }
    }
}
