/*
 * Checks plug-in start-up when nothing listens on the configured port, and a server ping with no
 * port set. Both rely on the shared settings and registry, so tests run one at a time.
 */
using System;
using System.IO;
using System.Reflection;

using Resto.Front.Api.Host;

using Xunit;

namespace Resto.Front.Api.fidelioPlugin.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void WithNoServerRegistersFidelioFailsPaymentsRefusesASecondPluginAndDisposeRemovesIt()
        {
            // Nothing listens on this port, so the plug-in still registers but a pay fails with
            // AutFailed.
            TestFront.PointSettingsAt(TestFront.FreePort());
            OperationService registry = (OperationService)PluginContext.Operations;

            using (new FidelioPaymentTypePlugin())
            {
                IPaymentProcessor processor = registry.GetPaymentSystem("Fidelio");
                Assert.Equal("Fidelio Payment", processor.PaymentSystemName);
                TestFront.AssertFails(ResourceText.AutFailed, () => TestFront.Pay(processor, 5m, 101, new PaymentDataContext()));

                // A second plug-in's refused registration is only logged to the console, so the
                // output is captured and restored in finally.
                TextWriter console = Console.Out;
                StringWriter log = new StringWriter();
                Console.SetOut(log);
                try
                {
                    new FidelioPaymentTypePlugin().Dispose();
                }
                finally
                {
                    Console.SetOut(console);
                }

                Assert.Contains("Payment system 'Fidelio': 'Fidelio Payment' wasn't registered", log.ToString());
                // The refused plug-in neither replaced nor removed the first registration.
                Assert.Same(processor, registry.GetPaymentSystem("Fidelio"));
            }

            Assert.Null(registry.GetPaymentSystem("Fidelio"));
        }

        /// <summary>
        /// The ping runs on the timer's thread, where an exception would end the process.
        /// </summary>
        [Fact]
        public void APingWithNoPortSetIsOnlyLogged()
        {
            TestFront.PointSettingsAt(0);

            using (FidelioOperationDriver driver = new FidelioOperationDriver())
            {
                // PingServer is private and is called by reflection; the test passes when no
                // exception escapes it.
                typeof(FidelioOperationDriver).GetMethod("PingServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(driver, null);
            }
        }
    }
}
