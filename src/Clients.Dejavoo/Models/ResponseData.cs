/*
 * Holds a terminal reply's result code, message and reference id, which ReceiptHelpers prints as
 * labelled pairs.
 */
namespace Clients.Dejavoo.Models
{
    /// <summary>
    /// Ответ терминала.
    /// </summary>
    public class ResponseData
    {
        public string ResultCode { get; set; }

        public string Message { get; set; }

        public string ReferenceId { get; set; }
    }
}
