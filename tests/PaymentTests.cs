/*
 * Runs the plug-in's pay, return and emergency cancel against an in-process FidelioInterfaceServer
 * and checks room balances and rollback data. xUnit builds a new instance for each test, so the
 * rooms start at a balance of 0. The constructor starts the server, points the settings at its
 * port and only then makes the plug-in and looks up its processor. Dispose unloads the plug-in so
 * the next test's plug-in can register "Fidelio" again in the shared registry.
 */
using System;
using System.Threading.Tasks;

using FidelioServer;

using Resto.Front.Api.Host;

using Xunit;

namespace Resto.Front.Api.fidelioPlugin.Tests
{
    /// <summary>
    /// The payment jobs through the plug-in as the front calls it, against the server stand-in.
    /// </summary>
    public sealed class PaymentTests : IDisposable
    {
        /// <summary>
        /// Balance is in minor units: a pay of 12.50m is expected as 1250.
        /// </summary>
        private readonly Room smith = new Room("101", "12345", "Smith", false);

        /// <summary>
        /// The server answers this room with ASNP, so paying to it fails and its balance stays 0.
        /// </summary>
        private readonly Room noPostGuest = new Room("205", "12400", "Brown", true);

        private readonly FidelioInterfaceServer server;

        private readonly FidelioPaymentTypePlugin plugin;

        private readonly IPaymentProcessor processor;

        public PaymentTests()
        {
            // Port 0 lets Start take a free port; Port is read only after Start has filled it in.
            server = new FidelioInterfaceServer(0, new[] { smith, noPostGuest });
            server.Start();
            TestFront.PointSettingsAt(server.Port);
            plugin = new FidelioPaymentTypePlugin();
            processor = ((OperationService)PluginContext.Operations).GetPaymentSystem("Fidelio");
        }

        public void Dispose()
        {
            plugin.Dispose();
            server.Stop();
        }

        [Fact]
        public void PayChargesTheRoomAndKeepsItAsRollbackData()
        {
            PaymentDataContext context = new PaymentDataContext();

            TestFront.Pay(processor, 12.50m, 101, context);

            Assert.Equal(1250, smith.Balance);
            Assert.Equal("101", context.GetRollbackData());
        }

        [Fact]
        public void ReturnPostsTheNegatedSumToTheSavedRoom()
        {
            PaymentDataContext context = new PaymentDataContext();
            // No dialog is passed here, so the room can come only from the rollback data; 12.50m
            // negated gives -1250.
            context.SetRollbackData("101");

            processor.ReturnPayment(12.50m, null, Guid.Empty, Guid.NewGuid(), null, null, null, null, context);

            Assert.Equal(-1250, smith.Balance);
        }

        [Fact]
        public void EmergencyCancelPostsTheNegatedSumToTheSavedRoom()
        {
            PaymentDataContext context = new PaymentDataContext();
            context.SetRollbackData("101");

            processor.EmergencyCancelPayment(3m, null, Guid.Empty, Guid.NewGuid(), null, null, null, null, context);

            Assert.Equal(-300, smith.Balance);
        }

        [Fact]
        public void FailuresGiveTheirOwnMessagesAndBookNothing()
        {
            PaymentDataContext context = new PaymentDataContext();

            // No dialog answer gives NoRoomNumber, an unknown room 999 gives RoomFailed, the
            // no-post room gives PayFailed, and a return with an empty context gives NoRoomNumber.
            TestFront.AssertFails(ResourceText.NoRoomNumber, () => TestFront.Pay(processor, 5m, null, context));
            TestFront.AssertFails(ResourceText.RoomFailed, () => TestFront.Pay(processor, 5m, 999, context));
            TestFront.AssertFails(ResourceText.PayFailed, () => TestFront.Pay(processor, 5m, 205, context));
            TestFront.AssertFails(ResourceText.NoRoomNumber, () => processor.ReturnPayment(5m, null, Guid.Empty, Guid.NewGuid(), null, null, null, null, context));

            Assert.Null(context.GetRollbackData());
            Assert.Equal(0, noPostGuest.Balance);
        }

        [Fact]
        public async Task AfterTheServerRestartsOnePayFailsAndTheNextIsBooked()
        {
            // Restarting closes the connections the plug-in holds; the first pay after that must
            // fail with AutFailed, and only the second books 5m, which is 500.
            server.Stop();
            server.Start();
            PaymentDataContext context = new PaymentDataContext();

            Task failedPay = Task.Run(() => TestFront.AssertFails(ResourceText.AutFailed, () => TestFront.Pay(processor, 5m, 101, context)));
            // The 45-second bound makes a hanging pay fail the test instead of blocking it.
            Assert.Same(failedPay, await Task.WhenAny(failedPay, Task.Delay(TimeSpan.FromSeconds(45))));
            await failedPay;
            TestFront.Pay(processor, 5m, 101, context);

            Assert.Equal(500, smith.Balance);
        }
    }
}
