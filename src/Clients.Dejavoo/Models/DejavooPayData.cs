namespace Clients.Dejavoo.Models
{
    /// <summary>
    /// Данные платежа Dejavoo в его CustomData.
    /// </summary>
    public class DejavooPayData
    {
        /// <summary>
        /// Payment data without it is left out of the cheque footer and the payment count.
        /// </summary>
        public string ReferenceId { get; set; }

        public string CardType { get; set; }

        /// <summary>
        /// Например ****1234.
        /// </summary>
        public string CardNumber { get; set; }

        public string AuthCode { get; set; }

        public decimal Amount { get; set; }
    }
}
