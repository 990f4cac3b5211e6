/*
 * Prints receipts from a Dejavoo card terminal flow into the Resto front: payment slips for
 * customer and merchant, a merchant copy of an order cheque, footers appended to order cheques,
 * and plain text from terminal responses. Every print path builds an XElement "doc" tree, wraps it
 * in a Document and goes through TryPrint, which picks the first printer it can get. Receipt
 * footer storage serves two roles: it counts the payments recorded for an order, which decides
 * when payment slips are printed, and it appends the stored footer to cheques. Exceptions are
 * logged and swallowed in TryPrintPaymentReceipt, TryPrintCopyOrderReceipt and TryPrint.
 */
using Clients.Dejavoo.Models;
using LazyCache;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace Plugin.App.Services.Dejavoo
{
    /// <summary>
    /// Implements IPrintService; it keeps no state of its own between calls beyond the injected
    /// services.
    /// </summary>
    public class PrintService : IPrintService
    {
        private readonly ILogger _logger;
        
        private readonly IAppCache _cache;
        
        private readonly IOperationService _operationService;
        
        /// <summary>
        /// Keyed by order id; it supplies both the per-order payment count and the footer markup.
        /// </summary>
        private readonly IReceiptFooterStorageService _footerStorageService;

        /// <summary>
        /// Read through Get() at each print rather than stored, so tip values come from the
        /// configuration current at that moment.
        /// </summary>
        private readonly BaseConfigurationService<DejavooConfig> _configurationService;

        public PrintService(
            ILogger logger, 
            IAppCache cache,
            IOperationService operationService,
            IReceiptFooterStorageService footerStorageService, 
            BaseConfigurationService<DejavooConfig> configurationService)
        {
            _logger = logger;
            _cache = cache;
            
            _operationService = operationService;
            _footerStorageService = footerStorageService;
            
            _configurationService = configurationService;
        }

        #region [+]  Print single check PaymentReceipt 

        /// <inheritdoc />
        public void TryPrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData)
        {
            try
            {
                // The footer storage count comes first; the order is consulted only when that
                // count is exactly one.
                var paymentsCountByFooter = _footerStorageService.CountPayments(order.Id);
                
                if (paymentsCountByFooter == 1)
                {
                    // The order is fetched again so its payment list is current; the parameter is
                    // overwritten and the fresh order goes to the print calls.
                    order = _operationService.TryGetOrderById(order.Id);
                    // Counts order payments of the same payment type as this one, e.g. two card
                    // payments of that type give 2; a null order or no match gives 0.
                    var payments = order?.Payments.Count(item => item.Type.Id.Equals(payment.Type.Id)) ?? 0;
                    // A zero order count keeps the footer count, so the method then returns at the
                    // single-payment check.
                    if (payments != 0) paymentsCountByFooter = payments;
                }

                // Zero means no payment is recorded for this order, so nothing is printed.
                if (paymentsCountByFooter == 0)
                {
                    return;
                }

                if (paymentsCountByFooter == 1)
                {
                    return; //Ждём платежа.
                }
            
                // Reached only when the count is two or more, e.g. a footer count of 1 raised to 2
                // by the order's payments; the customer copy prints before the merchant copy.
                PrintPaymentReceiptForCustomer(order, payment, payData);
                PrintPaymentReceiptForMerchant(order, payment, payData);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[{ModuleName}][{MethodName}]: {ErrorMessage}",
                    nameof(PrintService), nameof(TryPrintPaymentReceipt), e.Message);
            }
        }

        /// <inheritdoc />
        public void PrintPaymentReceiptForMerchant(IOrder order, IPaymentItem payment, DejavooPayData payData)
        {
            // The header generator adds restaurant data and the MERCHANT COPY title before the
            // payment data; the footer generator adds the tip area built from the configured tip
            // values.
            PrintPaymentReceipt(order, payment, payData, (data, element) =>
            {
                ReceiptHelpers.AddRestaurantData(element, _operationService);

                element.Add(new XElement("center", new XElement("f2", $"Merchant Copy".ToUpper())));
            }, (data, element) =>
            {
                ReceiptHelpers.AddTipAreaForManuallySpecifying(element, data, order, _configurationService.Get().TipValues);
            });
        }

        /// <inheritdoc />
        public void PrintPaymentReceiptForCustomer(IOrder order, IPaymentItem payment, DejavooPayData payData)
        {
            // Same layout as the merchant copy; only the title text differs.
            PrintPaymentReceipt(order, payment, payData, (data, element) =>
            {
                ReceiptHelpers.AddRestaurantData(element, _operationService);

                element.Add(new XElement("center", new XElement("f2", $"Customer Copy".ToUpper())));
            }, (data, element) =>
            {
                ReceiptHelpers.AddTipAreaForManuallySpecifying(element, data, order, _configurationService.Get().TipValues);
            });
        }

        #endregion


        #region [+]  Print copy order ChequeTask 

        /// <summary>
        /// Builds and prints a merchant copy of an order cheque from the cheque task, adding
        /// donation lines and a total that includes them.
        /// </summary>
        public void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions)
        {
            try
            {
                if (chequeTask == null)
                {
                    // These argument exceptions are caught by the catch block below, so a null
                    // argument is logged and nothing prints.
                    throw new ArgumentNullException(nameof(chequeTask));
                }

                if (device == null)
                {
                    throw new ArgumentNullException(nameof(device));
                }

                if (chequeExtensions == null)
                {
                    throw new ArgumentNullException(nameof(chequeExtensions));
                }

                var stopwatch = Stopwatch.StartNew();

                var doc = new XElement("doc");
                // May be null; the till shift number then prints empty.
                var tillShift = _operationService.TryGetCafeSessionByCashRegister(device);

                var order = _operationService.TryGetOrderById(chequeTask.OrderId);

                ReceiptHelpers.AddRestaurantData(doc, _operationService);

                // Each extension document from BeforeCheque is preceded by an "np" element.
                foreach (var beforeChequeDocument in chequeExtensions.BeforeCheque)
                {
                    doc.Add(new XElement("np"));
                    doc.Add(beforeChequeDocument.Markup);
                }

                doc.Add(
                    new XElement("left", $"Current terminal: {device.FriendlyName}"),

                    new XElement("pair",
                        new XAttribute("left", $"Cash register: {device.SerialNumber}"),
                        new XAttribute("right", $"Till shift:{tillShift?.Number}")),

                    new XElement("pair",
                        new XAttribute("left", "Date:"),
                        new XAttribute("right", $"{chequeTask.OperationTime:d} {chequeTask.OperationTime:hh:mm tt}")
                    )
                );

                // One Table line per table attached to the order.
                foreach (var table in order.Tables)
                {
                    doc.Add(
                        new XElement("pair",
                            new XAttribute("left", "Table:"),
                            new XAttribute("right", $"#{table.Number}")
                        )
                    );
                }

                doc.Add(
                    new XElement("pair",
                        new XAttribute("left", $"Cashier: {chequeTask.CashierName}"),
                        new XAttribute("right", $"Waiter: {order?.Waiter?.Name}")
                    ),

                    new XElement("center", new XElement("f2", $"Merchant Copy".ToUpper())),
                    new XElement("center",
                        new XElement("f2", $"Check #{chequeTask.OrderNumber}".ToUpper())),
                    new XElement("line")
                );

                order = _operationService.TryGetOrderById(chequeTask.OrderId);
                // GroupBy is deferred, so this grouping is evaluated when enumerated, here in the
                // non-banquet branch and again for the total; with no donations the sequence is
                // empty.
                var donationsGroupByType = order?.Donations?.GroupBy(item => item.Type.Name) 
                                           ?? Enumerable.Empty<IGrouping<string, IPaymentItem>>();

                // Cash payments are listed first, then card payments, each with its sum to two
                // decimals.
                foreach (var payment in chequeTask.CashPayments)
                {
                    doc.Add(
                        new XElement("pair",
                            new XAttribute("left", payment.Name ?? ""),
                            new XAttribute("right", $"${payment.Sum:F2}")
                        )
                    );
                }

                foreach (var payment in chequeTask.CardPayments)
                {
                    doc.Add(
                        new XElement("pair",
                            new XAttribute("left", payment.Name ?? ""),
                            new XAttribute("right", $"${payment.Sum:F2}")
                        )
                    );
                }


                _logger.Information("ChequeTask.CardPayment: {@CashPayment}", chequeTask.CashPayment);
                _logger.Information("ChequeTask.CardPayments: {@CashPayments}", chequeTask.CashPayments);
                _logger.Information("ChequeTask.CardPayments: {@CardPayments},", chequeTask.CardPayments);

                if (order != null)
                {
                    _logger.Information("Order.IsBanquetOrder: {IsB}", order.IsBanquetOrder);
                    _logger.Information("Donations: {@Donations}", order.Donations);
                    _logger.Information("Payments: {@Payments}", order.Payments);

                    // Logs the first order payment whose sum equals the sum of any card payment in
                    // the task.
                    _logger.Information("Попытка связать chequeTask.CardPayments с order.Payments: {@Payment}",
                        order.Payments.FirstOrDefault(x => chequeTask.CardPayments.Select(s => s.Sum).Contains(x.Sum)));
                }
                else
                {
                    _logger.Information("order is null");
                }

                // Filled only in the banquet branch: donation type name to summed donation amount.
                var donationsSumByType = new Dictionary<string, decimal>();


                if (!order.IsBanquetOrder)
                {
                    // One line per donation type with the sum of that group, e.g. two Tip
                    // donations of 5 and 3 print "Tip $8.00".
                    foreach (var donations in donationsGroupByType)
                    {
                        doc.Add(
                            new XElement("pair",
                                new XAttribute("left", donations.Key ?? ""),
                                new XAttribute("right", $"${donations.Sum(donation => donation.Sum):F2}")
                            )
                        );
                    }
                }
                else
                {
                    // For banquet orders only donations linked to card payments in this task are
                    // shown.
                    foreach (var currentPayment in chequeTask.CardPayments)
                    {
                        //Поиск первого оплаченного платежа по сумме и названию.
                        var payment = order.Payments.FirstOrDefault(x =>
                            currentPayment.Sum == x.Sum && currentPayment.Name == x.Type.Name);

                        if (payment == null)
                        {
                            _logger.Debug("Не удалось связать чековый платеж с Payments заказа по Sum и Type.Name");
                            continue;
                        }

                        //Поиск первого доната с тем же ReferenceId, что и у платежа.
                        var donation = order.Donations.FirstOrDefault(x =>
                            x.GetAdditionalData<DejavooPayData>()?.ReferenceId is string referenceId &&
                            referenceId == payment.GetAdditionalData<DejavooPayData>()?.ReferenceId);

                        if (donation == null)
                        {
                            _logger.Debug(
                                "Для платежа [{Name}:{Id}] не удалось найти order.Donations с таким же ReferenceId в CustomData",
                                payment.Type.Name, payment.Id);
                            continue;
                        }


                        // Accumulates by donation type name, e.g. donations of 5 and 3 of the same
                        // type linked to two card payments become one entry of 8.
                        if (donationsSumByType.TryGetValue(donation.Type.Name, out var donationSum))
                        {
                            donationsSumByType[donation.Type.Name] += donation.Sum;
                            _logger.Debug("Расширен донат {Name} на сумму {Sum}. Итого теперь: {Total}",
                                donation.Type.Name, donation.Sum, donationsSumByType[donation.Type.Name]);
                        }
                        else
                        {
                            donationsSumByType.Add(donation.Type.Name, donation.Sum);
                            _logger.Debug("Добавлен донат {Name} на сумму {Sum}",
                                donation.Type.Name, donation.Sum);
                        }
                    }

                    foreach (var keyValuePair in donationsSumByType)
                    {
                        doc.Add(
                            new XElement("pair",
                                new XAttribute("left", keyValuePair.Key ?? ""),
                                new XAttribute("right", $"${keyValuePair.Value:F2}")
                            )
                        );
                    }
                }

                // Separator between the payment and donation lines and the total.
                doc.Add(new XElement("line"));

                #region CARD_PAYMENTS_FIX

                // The order is fetched again; this instance decides the banquet branch of the
                // total and supplies the id for the footer.
                order = _operationService.TryGetOrderById(chequeTask.OrderId);
                // Default total is every donation on the order, summed over all type groups.
                var totalDonationsSum = donationsGroupByType.Sum(donation => donation.Sum(item => item.Sum));

                if (order.IsBanquetOrder)
                {
                    // For banquet orders the total uses only the matched donations collected
                    // above.
                    totalDonationsSum = donationsSumByType.Sum(x => x.Value);

                    _logger.Debug("Сумма всех donations найденных по типу оплаты из CardPayments = {Sum}",
                        totalDonationsSum);
                }

                #endregion

                // Total is the cheque result sum plus the donation total, e.g. 100 plus 15 prints
                // "TOTAL AMT $115.00".
                doc.Add(
                    new XElement("pair",
                        new XAttribute("left", "TOTAL AMT"),
                        new XAttribute("right", $"${chequeTask.ResultSum + totalDonationsSum:F2}")
                    )
                );

                // The stored footer for the order goes after the total and before the AfterCheque
                // extension documents.
                _footerStorageService.TryAddReceiptFooterToElement(order.Id, doc);

                foreach (var afterChequeDocument in chequeExtensions.AfterCheque)
                {
                    doc.Add(new XElement("np"));
                    doc.Add(afterChequeDocument.Markup);
                }

                var document = new Document() {Markup = doc};
                // Print failures are handled inside TryPrint; the elapsed time is logged
                // afterwards in either case.
                TryPrint(document);

                stopwatch.Stop();
                _logger.Information("[{ModuleName}][{MethodName}] stopwatch:{Stopwatch}",
                    nameof(PrintService), nameof(TryPrintCopyOrderReceipt), stopwatch.Elapsed);
            }
            catch (Exception e)
            {
                _logger.Error(e, "[{ModuleName}][{MethodName}]: {ErrorMessage}",
                    nameof(PrintService), nameof(TryPrintCopyOrderReceipt), e.Message);
            }
        }

        #endregion


        /// <inheritdoc />
        public BeforeDoCheckActionResult GetOrderReceipt(IOrder order)
        {
            // Returns the order's stored footer as one AfterCheque document for the front to
            // append to the cheque, and logs how long building it took.
            var stopwatch = Stopwatch.StartNew();
            // If no footer is stored for the order, the document is this empty "left" element.
            var footer = new XElement("left");
            _footerStorageService.TryAddReceiptFooterToElement(order.Id, footer);
            stopwatch.Stop();
            _logger.Information("[{ModuleName}][{MethodName}] stopwatch:{Stopwatch}",
                nameof(PrintService), nameof(GetOrderReceipt), stopwatch.Elapsed);

            return new BeforeDoCheckActionResult() {AfterCheque = new List<Document>() {new Document() {Markup = footer}}};
        }

        #region [+]  Direct print data 

        /// <summary>
        /// Печатает пользователю данные ответа терминала.
        /// </summary>
        public void PrintResponseData(ResponseData responseData, string description)
        {
            var doc = new XElement("doc");
            // The description and the terminal response fields are laid out by the helper, which
            // also receives the operation service.
            ReceiptHelpers.AddResponseData(doc, responseData, description, _operationService);

            var document = new Document() {Markup = doc};
            TryPrint(document);
        }

        /// <summary>
        /// Печать обычной информации.
        /// </summary>
        /// <param name="description">Описание, которое будет напечатано.</param>
        public void PrintInfo(string description)
        {
            var doc = new XElement("doc");
            // Passes a null response so only the description is printed.
            ReceiptHelpers.AddResponseData(doc, null, description, _operationService);

            var document = new Document() {Markup = doc};
            TryPrint(document);
        }

        #endregion

        #region [+]  Serivce Вспомогательные   

        /// <summary>
        /// Assembles one payment slip in a fixed order: header generator, payment data from the
        /// order and pay data, then footer generator; a null generator is skipped.
        /// </summary>
        private void PrintPaymentReceipt(IOrder order, IPaymentItem payment, DejavooPayData payData, Action<DejavooPayData, XElement> beforeGenerator = null, Action<DejavooPayData, XElement> afterGenerator = null)
        {
            var doc = new XElement("doc");

            beforeGenerator?.Invoke(payData, doc);
            ReceiptHelpers.AddPaymentData(doc, order, payData);
            afterGenerator?.Invoke(payData, doc);

            var document = new Document() {Markup = doc};
            TryPrint(document);
        }

        #endregion

        #region [+]  Print   

        /// <summary>
        /// Попыдтка печатии документа.
        /// </summary>
        private void TryPrint(Document document)
        {
            try
            {
                var printer = _operationService.TryGetReceiptChequePrinter(false);

                if (printer == null)
                {
                    // The section is cast to IRestaurantSection to pass a typed null argument.
                    printer = _operationService.TryGetBillPrinter((IRestaurantSection)null, false);
                }

                if (printer == null)
                {
                    printer = _operationService.TryGetDocumentPrinter((IRestaurantSection)null, false);
                }

                if (printer == null)
                {
                    printer = _operationService.GetReportPrinter();
                }

                _operationService.Print(printer, document, false);
            }
            catch (Exception e)
            {
                // A failed print is only logged; callers are not told that nothing was printed.
                _logger.Error(e, e.Message);
            }
        }

        #endregion
    }
}
