// Stand-in for the front's host part, which the real front program provides to its plug-ins:
// the log, the registry of payment systems, and the console view manager, order and payment
// data context that the example program uses to play the front's part.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; } = new ConsoleLog();

        public static IOperationService Operations { get; } = new OperationService();
    }
}

namespace Resto.Front.Api.Host
{
    /// <summary>
    /// Writes each line with its level to the console.
    /// </summary>
    internal sealed class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO", message);

        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));

        public void Warn(string message) => Write("WARN", message);

        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));

        public void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine("[{0}] {1}", level, message);
        }
    }

    /// <summary>
    /// The front's registry of payment systems, keyed by PaymentSystemKey.
    /// </summary>
    public sealed class OperationService : IOperationService
    {
        private readonly Dictionary<string, IPaymentProcessor> paymentSystems = new Dictionary<string, IPaymentProcessor>();

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool flag)
        {
            string key = paymentProcessor.PaymentSystemKey;
            lock (paymentSystems)
            {
                if (paymentSystems.ContainsKey(key))
                {
                    throw new PaymentSystemRegistrationException($"Payment system key '{key}' is already registered.");
                }

                paymentSystems.Add(key, paymentProcessor);
            }

            return Disposable.Create(() =>
            {
                lock (paymentSystems)
                {
                    paymentSystems.Remove(key);
                }
            });
        }

        /// <summary>
        /// The processor registered under the key, or null.
        /// </summary>
        public IPaymentProcessor GetPaymentSystem(string key)
        {
            lock (paymentSystems)
            {
                paymentSystems.TryGetValue(key, out IPaymentProcessor paymentProcessor);
                return paymentProcessor;
            }
        }
    }

    /// <summary>
    /// Shows a dialog's title on the console and reads the answer from standard input. An empty
    /// or non-number answer gives no result, as a cancelled dialog does.
    /// </summary>
    public sealed class ConsoleViewManager : IViewManager
    {
        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type, string initialValue)
        {
            Console.WriteLine(title);
            return long.TryParse(Console.ReadLine()?.Trim(), out long number) ? new NumberInputDialogResult(number) : null;
        }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class PaymentDataContext : IPaymentDataContext
    {
        private string rollbackData;

        public string GetRollbackData() => rollbackData;

        public void SetRollbackData(string data) => rollbackData = data;
    }
}
