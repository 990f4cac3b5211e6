/*
 * Counts an order's Dejavoo payments and appends their footer lines to markup.
 */
using System;
using System.Xml.Linq;

namespace Plugin.App.Interfaces
{
    public interface IReceiptFooterStorageService
    {
        int CountPayments(Guid orderId);

        void TryAddReceiptFooterToElement(Guid orderId, XElement element);
    }
}
