/*
 * Builds one FidelioOperationDriver, connects it and runs the handshake, then registers a
 * FidelioPaymentProcessor with the host. A failed connect or handshake is only logged; the driver
 * reconnects on the next ping or payment. Missing server settings, however, make InitClient throw
 * out of the constructor. Everything started is gathered in subscriptions, so Dispose stops the
 * ping and closes the socket.
 */
using System;
using System.Reactive.Disposables;

using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.fidelioPlugin
{
    /// <summary>
    /// Основной класс плагина.
    /// </summary>
    [PluginLicenseModuleId(21011308)]
    public class FidelioPaymentTypePlugin : IFrontPlugin
    {
        public FidelioPaymentTypePlugin()
        {
            FidelioOperationDriver fidelioOperationDriver = new FidelioOperationDriver();
            fidelioOperationDriver.InitClient();

            if (!fidelioOperationDriver.LinkStart())
            {
                PluginContext.Log.Warn("FidelioPayment cannot start: No Link start.");
            }

            if (!fidelioOperationDriver.InitProtocol())
            {
                PluginContext.Log.Warn("FidelioPayment cannot start: No init Server.");
            }

            // The driver is added before registration, so it is still disposed when registration
            // fails below.
            subscriptions = new CompositeDisposable
                                {
                                    fidelioOperationDriver
                                };
            
            FidelioPaymentProcessor paymentProcessor = new FidelioPaymentProcessor(fidelioOperationDriver);

            // Регистрируем плагин на сервере как обработчик определенного типа оплаты (поле PaymentSystemName в окне типов оплаты).
            try
            {
                IDisposable processorRegistration = PluginContext.Operations.RegisterPaymentSystem(paymentProcessor, false);
                subscriptions.Add(processorRegistration);
            }
            catch (PaymentSystemRegistrationException ex)
            {
                PluginContext.Log.WarnFormat("Payment system '{0}': '{1}' wasn't registered. Reason: {2}", paymentProcessor.PaymentSystemKey, paymentProcessor.PaymentSystemName, ex.Message);
                // Returning here keeps the driver and its ping running until Dispose, even though
                // no processor is registered.
                return;
            }

            PluginContext.Log.InfoFormat("Payment system '{0}': '{1}' was successfully registered on server.", paymentProcessor.PaymentSystemKey, paymentProcessor.PaymentSystemName);
        }

        public void Dispose()
        {
            if (subscriptions != null)
            {
                subscriptions.Dispose();
            }
        }


        /// <summary>
        /// Содержит ссылки на все подписки плагина .NET Remoting.
        /// </summary>
        private readonly CompositeDisposable subscriptions;        
    }
}
