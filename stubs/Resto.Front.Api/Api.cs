// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members that the plug-in calls.
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Print;
using System;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        IOrder TryGetOrderById(Guid orderId);

        CafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);

        Printer TryGetReceiptChequePrinter(bool throwIfNotFound);

        Printer TryGetBillPrinter(IRestaurantSection section, bool throwIfNotFound);

        Printer TryGetDocumentPrinter(IRestaurantSection section, bool throwIfNotFound);

        Printer GetReportPrinter();

        void Print(Printer printer, Document document, bool openCashDrawer);

        Restaurant GetHostRestaurant();

        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IChequeTaskProcessor
    {
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions);

        void AfterDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions);
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
    }

    public class Restaurant
    {
        public string Name { get; set; }

        public string Address { get; set; }
    }
}
