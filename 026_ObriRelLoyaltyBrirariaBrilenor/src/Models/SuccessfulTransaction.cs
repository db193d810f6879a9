namespace ObriRel.Loyalty.Briraria.Brilenor.Models
{
    /// <summary>
    /// The purchase booked by hold payment, kept on the order ("SuccessfulTransactionExternalData"):
    /// the guest's client GUID and the points written off; cancel payment refunds it.
    /// </summary>
    public class SuccessfulTransaction
    {
        public SuccessfulTransaction(string clientId, int sum)
        {
            ClientId = clientId;
            Sum = sum;
        }

        public string ClientId { get; set; }
        public int Sum { get; set; }
    }
}
