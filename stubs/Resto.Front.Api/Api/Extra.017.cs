// Stand-in for the front program's plugin API (see README): the exception 017 retries on, raised when
// an order was changed since the plugin read it.
namespace Resto.Front.Api.Exceptions
{
    [System.Serializable]
    public class EntityModifiedException : ApiException
    {
        public EntityModifiedException(string message) : base(message) { }
        protected EntityModifiedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
