/*
 * Carries an optional numeric error code alongside an exception message, and keeps that code
 * through binary serialization via the protected constructor and GetObjectData. ToString puts the
 * code in front of the message. Constructors taking an Exception use the innermost exception's
 * message from GetExceptionString.
 */
using Get.Component.ExternalOperations.Extentions;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Get.Component.ExternalOperations.Exeptions
{
    [Serializable]
    public class ExternalOperationException : Exception
    {
        [JsonConstructor]
        public ExternalOperationException() { }

        public ExternalOperationException(string message) : base(message) { }

        /// <summary>
        /// Wraps the given exception without keeping it as InnerException; only its innermost
        /// message is copied.
        /// </summary>
        public ExternalOperationException(Exception exception) : base(exception.GetExceptionString()) { }

        public ExternalOperationException(short errorCode, string message) : base(message) => Code = errorCode;

        /// <summary>
        /// Takes the error-code enums of ExternalOperationCodes.cs; Code holds the enum's number.
        /// </summary>
        public ExternalOperationException(Enum errorCode, string message) : this(Convert.ToInt16(errorCode), message) { }

        /// <summary>
        /// Unlike the single-argument wrapper, this keeps the given exception as InnerException.
        /// </summary>
        public ExternalOperationException(short code, Exception exception) : base(exception.GetExceptionString(), exception) => Code = code;

        public short? Code { get; set; }

        protected ExternalOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads back the Code entry that GetObjectData writes, so both must use the same name
            // and type.
            this.Code = (short?)info.GetValue(nameof(Code), typeof(short?));
        }


        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Code), Code , typeof(short?));
        }

        public override string ToString()
        {
            var errorMessageBuilder = new StringBuilder();
            if (Code.HasValue)
            {
                // For Code 5 and message "Failed", the text is "[5] " on one line, "Failed" on the
                // next, then the base exception text.
                errorMessageBuilder.AppendLine($"[{Code}] ");
            }
            errorMessageBuilder.AppendLine(Message);

            return $"{errorMessageBuilder?.ToString()}{base.ToString()}";
        }

        
    }
}
