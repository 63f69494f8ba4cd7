/*
 * Connects the host's payment callbacks to FidelioOperationDriver. Pay charges a room, and
 * ReturnPayment and EmergencyCancelPayment refund it; each passes a flag and the sum to
 * ExecuteOperation, which throws to report failure. CanPaySilently declares silent payment
 * unavailable, and the silent entry points throw NotSupportedException, as does a refund without
 * an order. The remaining hooks accept every call and do nothing. The driver is shared with the
 * plugin, which owns and disposes it.
 */
using System;

using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.fidelioPlugin
{
    /// <summary>
    /// Примечание: Наследуемся от MarshalByRefObject, чтобы избежать сериализации объекта при передаче между доменами в процессе выполнения плагина.
    /// </summary>
    internal sealed class FidelioPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Returned by PaymentSystemKey and written into the registration log messages.
        /// </summary>
        private const string paymentSystemKey = "Fidelio";

        private const string paymentSystemName = "Fidelio Payment";

        /// <summary>
        /// Not disposed here; the plugin that creates the driver disposes it.
        /// </summary>
        private readonly FidelioOperationDriver _fidelioOperationDriver;

        public override object InitializeLifetimeService()
        {
            // Returning null gives this remoting object an infinite lease, so the host's proxy to
            // it does not expire while the plugin runs.
            return null;
        }

        public FidelioPaymentProcessor(FidelioOperationDriver fidelioOperationDriver)
        {
            _fidelioOperationDriver = fidelioOperationDriver;
        }

        /// <summary>
        /// ExecuteOperation takes the room from the context's rollback data and posts -sum, so this
        /// needs the room stored when Pay succeeded. A thrown failure propagates to the host and
        /// skips the completion log.
        /// </summary>
        public void ReturnPayment(decimal sum, 
                                  Guid? orderId, 
                                  Guid paymentTypeId, 
                                  Guid transactionId, 
                                  IPointOfSale pointOfSale, 
                                  IUser cashier, 
                                  IReceiptPrinter printer, 
                                  IViewManager viewManager, 
                                  IPaymentDataContext context)
        {
            PluginContext.Log.InfoFormat("ReturnPayment Fidelio {0}.", sum);

            _fidelioOperationDriver.ExecuteOperation(false, sum, orderId, printer, viewManager, context);

            PluginContext.Log.InfoFormat("ReturnPayment Fidelio complete.");
        }

        /// <summary>
        /// Returns false for every sum and order, declaring silent payment unavailable.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void PaySilently(decimal sum, 
                                IOrder order, 
                                IPaymentItem paymentItem, 
                                Guid transactionId, 
                                IPointOfSale pointOfSale, 
                                IUser cashier, 
                                IReceiptPrinter printer, 
                                IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void EmergencyCancelPaymentSilently(decimal sum, 
                                                   Guid? orderId, 
                                                   Guid paymentTypeId, 
                                                   Guid transactionId, 
                                                   IPointOfSale pointOfSale, 
                                                   IUser cashier, 
                                                   IReceiptPrinter printer, 
                                                   IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws on every call. This signature has no payment context, and ExecuteOperation would
        /// read the refund room from one.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing is collected ahead of payment; Pay asks for the room number itself.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Returning true allows every edit of the payment item.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) {
            return true;
        }

        /// <summary>
        /// Строковый ключ платежной системы. Должен быть уникальным
        /// среди всех платежных систем, поддерживаемых плагинами
        /// и непосредственно фронтом.
        /// </summary>
        public string PaymentSystemKey
        {
            get { return paymentSystemKey; }
        }

        /// <summary>
        /// Человекочитаемое название платежной системы.
        /// Отображается в списке существующих платежных систем в окне
        /// редактирования типов оплаты.
        /// </summary>
        public string PaymentSystemName
        {
            get { return paymentSystemName; }
        }
        
        /// <summary>
        /// Метод проведения внешней оплаты.
        /// </summary>
        /// <param name="sum">Сумма оплаты.</param>
        /// <param name="order">Заказ, к которому добавлена оплата.</param>
        /// <param name="paymentItem">Данные об оплате.</param>
        /// <param name="transactionId">Уникальный идентификатор транзакции (может использоваться
        /// для отмены транзакции по EMV-протоколам).</param>
        /// <param name="pointOfSale">Точка продажи.</param>
        /// <param name="cashier">Пользователь, совершающий операцию.</param>
        /// <param name="operationService">Операция, в рамках которой происходит прием оплаты.</param>
        /// <param name="printer">Фискальный регистратор (применяется для печати нефискальных
        /// чеков второй копии и чеков с ошибками).</param>
        /// <param name="viewManager">Вью-менеджер.</param>
        /// <param name="context">Контекст оплаты.</param>
        public void Pay(decimal sum, 
                        IOrder order, 
                        IPaymentItem paymentItem, 
                        Guid transactionId, 
                        IPointOfSale pointOfSale, 
                        IUser cashier, 
                        IOperationService operationService, 
                        IReceiptPrinter printer, 
                        IViewManager viewManager, 
                        IPaymentDataContext context)
        {
            PluginContext.Log.InfoFormat("Pay Fidelio {0}.", sum);
            
            // The driver uses order.Id only for logging, and a null order would throw here before
            // anything is posted.
            _fidelioOperationDriver.ExecuteOperation(true, sum, order.Id, printer, viewManager, context);

            PluginContext.Log.InfoFormat("Pay Fidelio complete.");
        }

        /// <summary>
        /// Makes the same refund call as ReturnPayment and writes the same log texts.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, 
                                           Guid? orderId, 
                                           Guid paymentTypeId, 
                                           Guid transactionId, 
                                           IPointOfSale pointOfSale, 
                                           IUser cashier, 
                                           IReceiptPrinter printer, 
                                           IViewManager viewManager, 
                                           IPaymentDataContext context)
        {
            PluginContext.Log.InfoFormat("ReturnPayment Fidelio {0}.", sum);

            _fidelioOperationDriver.ExecuteOperation(false, sum, orderId, printer, viewManager, context);

            PluginContext.Log.InfoFormat("ReturnPayment Fidelio complete.");
        }
    }
}
