using Clients.Dejavoo.Models;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IPrintService
    {
        /// <summary>
        /// Слипы клиента и мерчанта, если у заказа 2+ платежа Dejavoo.
        /// </summary>
        void TryPrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData);

        /// <summary>
        /// Слип мерчанта.
        /// </summary>
        void PrintPaymentReceiptForMerchant(IOrder order, IPaymentItem payment, DejavooPayData payData);

        /// <summary>
        /// Слип клиента.
        /// </summary>
        void PrintPaymentReceiptForCustomer(IOrder order, IPaymentItem payment, DejavooPayData payData);

        /// <summary>
        /// Prints the merchant copy once the cheque is done; a null chequeTask prints nothing.
        /// </summary>
        void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions);

        /// <summary>
        /// Подвал с платежами Dejavoo для печати после чека.
        /// </summary>
        BeforeDoCheckActionResult GetOrderReceipt(IOrder order);

        void PrintResponseData(ResponseData responseData, string description);

        /// <summary>
        /// If the receipt printer is missing, the tests expect the document printer to be used
        /// before the report printer.
        /// </summary>
        void PrintInfo(string description);
    }
}
