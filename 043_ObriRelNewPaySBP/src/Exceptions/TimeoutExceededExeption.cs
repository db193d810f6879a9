namespace ObriRel.NewPaySBP.Exceptions
{
    using System;

    /// <summary>
    /// Raised when no payment arrives before the QR expires.
    /// </summary>
    internal class TimeoutExceededExeption : Exception
    {
        public TimeoutExceededExeption()
        {
        }

        public TimeoutExceededExeption(string message)
            : base(message)
        {
        }
    }
}
