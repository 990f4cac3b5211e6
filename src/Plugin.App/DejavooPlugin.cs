/*
 * Hooks Dejavoo printing into the front. The constructor builds one PrintService over the host's
 * operation service and registers the plug-in as a cheque task processor. From then on the host's
 * before and after cheque calls reach the two methods below, which only look up the order or pass
 * the task on to PrintService. Dispose ends the registration.
 */
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Services.Dejavoo;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Serilog;
using System;

namespace Plugin.App
{
    /// <summary>
    /// Плагин, который создаёт iikoFront.
    /// </summary>
    public class DejavooPlugin : IFrontPlugin, IChequeTaskProcessor
    {
        private readonly IDisposable _chequeTaskProcessorRegistration;

        public DejavooPlugin()
        {
            // This is read once, here, and the same instance is shared by the print service and
            // the footer storage.
            var operationService = PluginContext.Operations;

            PrintService = new PrintService(
                Log.Logger,
                new CachingService(),
                operationService,
                new ReceiptFooterStorageService(operationService),
                new BaseConfigurationService<DejavooConfig>());

            // The token is kept only so that Dispose can remove this processor from the host.
            _chequeTaskProcessorRegistration = operationService.RegisterChequeTaskProcessor(this);
        }

        /// <summary>
        /// Для платёжной части плагина.
        /// </summary>
        public IPrintService PrintService { get; }

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions)
        {
            // Only the task's order id is used; the device and extensions may be null here, as the
            // tests pass them.
            return PrintService.GetOrderReceipt(PluginContext.Operations.TryGetOrderById(chequeTask.OrderId));
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions)
        {
            PrintService.TryPrintCopyOrderReceipt(chequeTask, device, chequeExtensions);
        }

        public void Dispose()
        {
            _chequeTaskProcessorRegistration.Dispose();
        }
    }
}
