/*
 * Runs the plug-in once against the in-memory FrontHost. Main builds an order whose two Visa
 * payments and one tip carry their Dejavoo data as JSON in CustomData, installs the host in
 * PluginContext, and then creates the plug-in, which registers itself as a cheque processor. It
 * then acts as the host for one cheque: it calls each processor before and after the cheque and
 * prints the footer that comes back. Last, it calls the print service's slip, response and info
 * printing directly. Every document goes to the receipt printer and is echoed to the console.
 */
using Clients.Dejavoo.Models;
using Newtonsoft.Json;
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using System;
using System.Linq;

namespace Host
{
    /// <summary>
    /// Plays iikoFront: loads the plug-in, runs one cheque, then prints what the payment side prints.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var visa = new PaymentType { Id = Guid.NewGuid(), Name = "Visa" };
            var payData = PayData("101", "****1234", 40m);
            var order = new Order
            {
                Id = Guid.NewGuid(),
                Number = 42,
                Tables = new[] { new Table { Number = 7 } },
                Waiter = new User { Name = "Anna" },
                Payments = new[] { Payment(visa, payData), Payment(visa, PayData("102", "****5678", 25.5m)) },
                Donations = new[] { Payment(new PaymentType { Name = "Tips" }, PayData("101", null, 6m)) }
            };
            var host = new FrontHost
            {
                Restaurant = new Restaurant { Name = "Blue Door", Address = "12 Main St" },
                TillShift = new CafeSession { Number = 3 },
                ReceiptPrinter = new Printer { Name = "Receipt printer" }
            };
            host.Orders.Add(order);
            // This must come before new DejavooPlugin(), because its constructor reads
            // PluginContext.Operations and registers itself with it.
            PluginContext.Operations = host;

            // Disposing the plug-in at the end of this block removes it from
            // host.ChequeTaskProcessors again.
            using (var plugin = new DejavooPlugin())
            {
                var chequeTask = new ChequeTask
                    { OrderId = order.Id, OrderNumber = 42, OperationTime = DateTime.Now, CashierName = "Mark", ResultSum = 65.5m };
                // The card payments mirror the order's payments: 40 + 25.50 = 65.50, which matches
                // ResultSum.
                chequeTask.CardPayments.AddRange(order.Payments.Select(payment =>
                    new ChequePaymentItem { Name = payment.Type.Name, Sum = payment.Sum }));
                var device = new CashRegisterInfo { FriendlyName = "Front 1", SerialNumber = "CR-001" };
                var chequeExtensions = new CashRegisterChequeExtensions();

                // ToList iterates a copy, so a processor that registers or unregisters during the
                // loop cannot break the enumeration.
                foreach (var processor in host.ChequeTaskProcessors.ToList())
                {
                    var result = processor.BeforeDoCheckAction(chequeTask, device, chequeExtensions);
                    result.AfterCheque.ForEach(document => host.Print(host.ReceiptPrinter, document, false));
                    processor.AfterDoCheckAction(chequeTask, device, chequeExtensions);
                }

                // The order holds two payments with a reference id, so this prints both a customer
                // slip and a merchant slip.
                plugin.PrintService.TryPrintPaymentReceipt(order, order.Payments[0], payData);
                plugin.PrintService.PrintResponseData(
                    new ResponseData { ResultCode = "0", Message = "Approved", ReferenceId = "101" }, "Sale approved");
                plugin.PrintService.PrintInfo("Terminal is ready");
            }
        }

        private static DejavooPayData PayData(string referenceId, string cardNumber, decimal amount)
        {
            return new DejavooPayData
                { ReferenceId = referenceId, CardType = "VISA", CardNumber = cardNumber, AuthCode = "A" + referenceId, Amount = amount };
        }

        private static PaymentItem Payment(PaymentType type, DejavooPayData payData)
        {
            // Sum is taken from the pay data, and CustomData holds that pay data as JSON, which is
            // the form GetAdditionalData reads back.
            return new PaymentItem
            {
                Sum = payData.Amount,
                Type = type,
                AdditionalData = new PaymentAdditionalData { CustomData = JsonConvert.SerializeObject(payData) }
            };
        }
    }
}
