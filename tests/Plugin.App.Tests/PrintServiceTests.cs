/*
 * Drives the print service through the plug-in against a FrontHost that has only a receipt
 * printer, then asserts on the XML text the printer recorded. xUnit builds a new instance for each
 * test, so each test starts from a fresh host, order, cheque task and registered plug-in, and
 * changes what it needs. Cheque footers and merchant copies go through the host's single
 * registered processor. Payment slips, response printing and info printing call PrintService
 * directly. Expected pairs are matched as serialized pair elements.
 */
using Clients.Dejavoo.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Plugin.App.Tests
{
    public class PrintServiceTests
    {
        private readonly FrontHost _host = new FrontHost
        {
            Restaurant = new Restaurant { Name = "Blue Door" },
            TillShift = new CafeSession { Number = 3 },
            ReceiptPrinter = new Printer()
        };

        /// <summary>
        /// Two Visa payments, ref 101 for 40 and ref 102 for 25.50, plus a 6 tip whose ref 101
        /// matches the first card payment.
        /// </summary>
        private readonly Order _order = new Order
        {
            Id = Guid.NewGuid(),
            Number = 42,
            Tables = new[] { new Table { Number = 7 } },
            Waiter = new User { Name = "Anna" },
            Payments = new[] { Payment("Visa", "101", 40m), Payment("Visa", "102", 25.5m) },
            Donations = new[] { Payment("Tips", "101", 6m) }
        };

        /// <summary>
        /// ResultSum is 40 + 25.50, the two card payments without the tip.
        /// </summary>
        private readonly ChequeTask _chequeTask = new ChequeTask { CashierName = "Mark", ResultSum = 65.5m };

        private readonly DejavooPlugin _plugin;

        public PrintServiceTests()
        {
            _host.Orders.Add(_order);
            _chequeTask.OrderId = _order.Id;
            _chequeTask.OrderNumber = 42;
            _chequeTask.CardPayments.AddRange(_order.Payments.Select(payment =>
                new ChequePaymentItem { Name = payment.Type.Name, Sum = payment.Sum }));
            // This must be set before the plug-in is built, since its constructor registers into
            // _host.ChequeTaskProcessors.
            PluginContext.Operations = _host;
            _plugin = new DejavooPlugin();
        }

        [Fact]
        public void ChequeFooter_HoldsEveryDejavooCardPayment()
        {
            // {"Id":7} parses but has no reference id, and "paid" is not JSON. Neither may reach
            // the footer, so exactly two "Auth code" lines are expected.
            _order.Payments = _order.Payments.Append(Foreign("Amex", "{\"Id\":7}")).Append(Foreign("Amex", "paid")).ToArray();

            var result = _host.ChequeTaskProcessors.Single().BeforeDoCheckAction(_chequeTask, null, null);

            var footer = result.AfterCheque.Single().Markup.ToString();
            Assert.Contains("VISA ****101 $40.00", footer);
            Assert.Contains("Auth code: A101 Ref: 101", footer);
            Assert.Contains("VISA ****102 $25.50", footer);
            // Splitting on "Auth code" yields one more part than there are occurrences.
            Assert.Equal(2, footer.Split("Auth code").Length - 1);
        }

        [Fact]
        public void MerchantCopyOfCheck_ShowsPaymentsTipsTotalFooterAndAfterCheque()
        {
            var extensions = new CashRegisterChequeExtensions();
            extensions.AfterCheque.Add(new Document { Markup = new XElement("left", "Thank you") });

            // The copy's TOTAL AMT is 40 + 25.50 + 6 tip = 71.50. "Thank you" comes from the
            // extensions' AfterCheque, and "Till shift:3" comes from the host's TillShift.
            var copy = Cheque(extensions).Single();
            foreach (var text in new[] { "Blue Door", "Current terminal: Front 1", "Till shift:3", Pair("Table:", "#7"),
                Pair("Cashier: Mark", "Waiter: Anna"), "MERCHANT COPY", "CHECK #42", Pair("Visa", "$40.00"),
                Pair("Visa", "$25.50"), Pair("Tips", "$6.00"), Pair("TOTAL AMT", "$71.50"), "VISA ****102", "Thank you" })
            {
                Assert.Contains(text, copy);
            }
        }

        [Fact]
        public void BanquetCheck_CountsOnlyTipsMatchedToItsCardPayments()
        {
            // Of three tips, only the one with ref 101 matches a card payment; the cash tip is not
            // Dejavoo data, and ref 999 matches nothing. The expected total stays 71.50 even with
            // the added Amex 3.
            _order.IsBanquetOrder = true;
            _order.Donations = new[] { Foreign("Tips", "cash"), Payment("Tips", "101", 6m), Payment("Tips", "999", 4m) };
            _order.Payments = _order.Payments.Append(Foreign("Amex", "paid")).ToArray();
            _chequeTask.CardPayments.Add(new ChequePaymentItem { Name = "Amex", Sum = 3m });

            var copy = Cheque(new CashRegisterChequeExtensions()).Single();
            Assert.Contains(Pair("Tips", "$6.00"), copy);
            Assert.Contains(Pair("TOTAL AMT", "$71.50"), copy);
        }

        [Fact]
        public void MissingChequeTask_PrintsNothing()
        {
            // A null cheque task must print nothing and must not throw.
            _host.ChequeTaskProcessors.Single().AfterDoCheckAction(null, new CashRegisterInfo(), null);

            Assert.Empty(Printed());
        }

        [Fact]
        public void PaymentSlips_CustomerThenMerchantCopyWithTipArea()
        {
            // The order has two Dejavoo payments, so both slips print at once, customer copy
            // first. The percentage rows are computed on 40: 15% → 6.00, 18% → 7.20, 20% → 8.00.
            _plugin.PrintService.TryPrintPaymentReceipt(_order, _order.Payments[0], PayData("101", 40m));

            var slips = Printed();
            Assert.Equal(2, slips.Count);
            Assert.Contains("CUSTOMER COPY", slips[0]);
            Assert.Contains("MERCHANT COPY", slips[1]);
            foreach (var text in new[] { "Blue Door", "CHECK #42", Pair("Card:", "VISA ****101"), Pair("AMOUNT", "$40.00"),
                Pair("15%", "$6.00"), Pair("18%", "$7.20"), Pair("20%", "$8.00"), "TIP" })
            {
                Assert.All(slips, slip => Assert.Contains(text, slip));
            }
        }

        [Fact]
        public void SingleDejavooPayment_NoSlipsUntilEachCopyIsAskedFor()
        {
            var payment = _order.Payments[0];
            // Only the first payment still counts as Dejavoo: the second has no AdditionalData,
            // and the third has JSON without a reference id. With one counted payment,
            // TryPrintPaymentReceipt prints nothing.
            _order.Payments = new[] { payment, new PaymentItem { Type = new PaymentType { Id = Guid.NewGuid() } }, Foreign("Amex", "{\"Id\":7}") };

            _plugin.PrintService.TryPrintPaymentReceipt(_order, payment, PayData("101", 40m));
            Assert.Empty(Printed());

            _plugin.PrintService.PrintPaymentReceiptForCustomer(_order, payment, PayData("101", 40m));
            _plugin.PrintService.PrintPaymentReceiptForMerchant(_order, payment, PayData("101", 40m));
            var slips = Printed();
            Assert.Contains("CUSTOMER COPY", slips[0]);
            Assert.Contains("MERCHANT COPY", slips[1]);
        }

        [Fact]
        public void TerminalResponseAndInfo_PrintHeaderDescriptionAndFields()
        {
            // ResultCode is unset, so its pair prints with an empty right value. The info document
            // is expected to carry the header but no Reference pair.
            _plugin.PrintService.PrintResponseData(new ResponseData { Message = "Approved", ReferenceId = "101" }, "Sale");
            _plugin.PrintService.PrintInfo("Ready");

            var documents = Printed();
            Assert.All(documents, document => Assert.Contains("Blue Door", document));
            Assert.Contains("Sale", documents[0]);
            Assert.Contains(Pair("Message:", "Approved"), documents[0]);
            Assert.Contains(Pair("Reference:", "101"), documents[0]);
            Assert.Contains("Ready", documents[1]);
            Assert.DoesNotContain("Reference", documents[1]);
        }

        [Fact]
        public void WithoutReceiptPrinter_DocumentGoesToNextPrinterInOrder()
        {
            // With no receipt printer, the document printer is expected to win over the report
            // printer.
            _host.ReceiptPrinter = null;
            _host.DocumentPrinter = new Printer();
            _host.ReportPrinter = new Printer();

            _plugin.PrintService.PrintInfo("Ready");

            Assert.Single(_host.DocumentPrinter.Documents);
            Assert.Empty(_host.ReportPrinter.Documents);
        }

        private List<string> Cheque(CashRegisterChequeExtensions extensions)
        {
            var device = new CashRegisterInfo { FriendlyName = "Front 1" };
            _host.ChequeTaskProcessors.Single().AfterDoCheckAction(_chequeTask, device, extensions);
            return Printed();
        }

        /// <summary>
        /// This reads only the receipt printer, so it suits only tests that keep one set.
        /// </summary>
        private List<string> Printed() => _host.ReceiptPrinter.Documents.Select(document => document.Markup.ToString()).ToList();

        /// <summary>
        /// LINQ to XML writes an empty element with attributes as &lt;pair left="…" right="…"
        /// /&gt;, which this string copies.
        /// </summary>
        private static string Pair(string left, string right) => $"<pair left=\"{left}\" right=\"{right}\" />";

        /// <summary>
        /// The card number and auth code are built from the reference id, so ref 101 gives ****101
        /// and A101.
        /// </summary>
        private static DejavooPayData PayData(string referenceId, decimal amount) => new DejavooPayData
            { ReferenceId = referenceId, CardType = "VISA", CardNumber = "****" + referenceId, AuthCode = "A" + referenceId, Amount = amount };

        private static PaymentItem Payment(string type, string referenceId, decimal amount) => new PaymentItem
        {
            Sum = amount,
            Type = new PaymentType { Name = type },
            AdditionalData = new PaymentAdditionalData { CustomData = JsonConvert.SerializeObject(PayData(referenceId, amount)) }
        };

        /// <summary>
        /// Платёж другой интеграции со своим CustomData.
        /// </summary>
        private static PaymentItem Foreign(string type, string customData) => new PaymentItem
        {
            Sum = 3m,
            Type = new PaymentType { Id = Guid.NewGuid(), Name = type },
            AdditionalData = new PaymentAdditionalData { CustomData = customData }
        };
    }
}
