// Stand-in for iikoFront itself: an in-memory host whose state is plain settable properties.
// Its printers record what they print and show it on the console.
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Print;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService
    {
        public List<IOrder> Orders { get; } = new List<IOrder>();

        public Restaurant Restaurant { get; set; }

        public CafeSession TillShift { get; set; }

        public Printer ReceiptPrinter { get; set; }

        public Printer BillPrinter { get; set; }

        public Printer DocumentPrinter { get; set; }

        public Printer ReportPrinter { get; set; }

        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public CafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) => TillShift;

        public Printer TryGetReceiptChequePrinter(bool throwIfNotFound) => ReceiptPrinter;

        public Printer TryGetBillPrinter(IRestaurantSection section, bool throwIfNotFound) => BillPrinter;

        public Printer TryGetDocumentPrinter(IRestaurantSection section, bool throwIfNotFound) => DocumentPrinter;

        public Printer GetReportPrinter() => ReportPrinter;

        public Restaurant GetHostRestaurant() => Restaurant;

        public void Print(Printer printer, Document document, bool openCashDrawer)
        {
            if (printer == null)
            {
                throw new InvalidOperationException("No printer to print on.");
            }

            printer.Documents.Add(document);
            Console.WriteLine($"--- {printer.Name} ---{Environment.NewLine}{document.Markup}");
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            ChequeTaskProcessors.Add(processor);
            return new Registration(() => ChequeTaskProcessors.Remove(processor));
        }

        private class Registration : IDisposable
        {
            private readonly Action _end;

            public Registration(Action end)
            {
                _end = end;
            }

            public void Dispose() => _end();
        }
    }
}
