/*
 * Reads the Dejavoo payments back out of an order the host holds: each payment's CustomData is
 * parsed as DejavooPayData, and only entries with a reference id count. CountPayments and the
 * footer rerun that lazy query, so each one sees the order as it is at call time. Only Payments
 * are read; Donations such as tips never reach the count or the footer.
 */
using Clients.Dejavoo.Models;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Plugin.App.Services
{
    /// <summary>
    /// Подвалы чека — платежи Dejavoo, которые хост хранит с заказом.
    /// </summary>
    public class ReceiptFooterStorageService : IReceiptFooterStorageService
    {
        private readonly IOperationService _operationService;

        public ReceiptFooterStorageService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        public int CountPayments(Guid orderId)
        {
            return GetPayData(orderId).Count();
        }

        public void TryAddReceiptFooterToElement(Guid orderId, XElement element)
        {
            foreach (var payData in GetPayData(orderId))
            {
                // Each payment adds two left lines, for example "VISA ****101 $40.00" followed by
                // "Auth code: A101 Ref: 101".
                element.Add(
                    new XElement("left", $"{payData.CardType} {payData.CardNumber} ${payData.Amount:F2}"),
                    new XElement("left", $"Auth code: {payData.AuthCode} Ref: {payData.ReferenceId}"));
            }
        }

        private IEnumerable<DejavooPayData> GetPayData(Guid orderId)
        {
            var order = _operationService.TryGetOrderById(orderId);

            // An unknown order gives an empty sequence, not null. Other integrations drop out:
            // CustomData that is not JSON parses to null, and JSON without ReferenceId, such as
            // {"Id":7}, leaves ReferenceId null.
            return order?.Payments.Select(payment => payment.GetAdditionalData<DejavooPayData>())
                       .Where(payData => payData?.ReferenceId != null)
                   ?? Enumerable.Empty<DejavooPayData>();
        }
    }
}
