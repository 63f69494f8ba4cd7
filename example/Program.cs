// The start: a console program that plays the front's part. It loads the plug-in as the front
// does, takes the payment system registered under "Fidelio", and reads cashier commands:
// pay SUM, return SUM, cancel SUM and quit.
using System;
using System.Globalization;

using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.fidelioPlugin;
using Resto.Front.Api.Host;

namespace Example
{
    /// <summary>
    /// Cashier commands are read until input ends or a line is exactly "quit" after trimming; each
    /// outcome is printed on the console.
    /// </summary>
    internal static class Program
    {
        private const string Commands = "Commands: pay SUM, return SUM, cancel SUM, quit";

        private static void Main()
        {
            // Disposing the plug-in at the end of the block unloads it as the front would, which
            // removes its "Fidelio" registration again.
            using (new FidelioPaymentTypePlugin())
            {
                // GetPaymentSystem exists only on the host class and not on IOperationService,
                // hence the cast; it gives null when nothing is registered under the key.
                IPaymentProcessor processor = ((OperationService)PluginContext.Operations).GetPaymentSystem("Fidelio");
                ConsoleViewManager viewManager = new ConsoleViewManager();
                // Returns and cancels use whichever context the last pay filled, so before any pay
                // they find no saved room.
                IPaymentDataContext context = new PaymentDataContext();
                Console.WriteLine(Commands);

                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // A command needs exactly two words and a sum in invariant culture;
                    // NumberStyles.Number also takes thousands separators, so "pay 1,250.00"
                    // parses to 1250 while "pay 12,50" is parsed as 1250, not 12.5.
                    if (words.Length != 2 || !decimal.TryParse(words[1], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal sum))
                    {
                        Console.WriteLine(Commands);
                        continue;
                    }

                    try
                    {
                        switch (words[0])
                        {
                            case "pay":
                                // A fresh context per pay ties a following return or cancel to
                                // this pay only, and a failed pay leaves it without a room.
                                context = new PaymentDataContext();
                                processor.Pay(sum, new Order(), null, Guid.NewGuid(), null, null, PluginContext.Operations, null, viewManager, context);
                                break;
                            case "return":
                                // No order or dialog answer is passed: the plug-in takes the room
                                // from the rollback data the last pay saved in the context.
                                processor.ReturnPayment(sum, null, Guid.Empty, Guid.NewGuid(), null, null, null, viewManager, context);
                                break;
                            case "cancel":
                                processor.EmergencyCancelPayment(sum, null, Guid.Empty, Guid.NewGuid(), null, null, null, viewManager, context);
                                break;
                            default:
                                Console.WriteLine(Commands);
                                // An unknown command word skips the "OK" below.
                                continue;
                        }

                        Console.WriteLine("OK");
                    }
                    catch (PaymentActionFailedException ex)
                    {
                        // Only the plug-in's payment failures are caught; their message is the
                        // text the cashier would see.
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }
    }
}
