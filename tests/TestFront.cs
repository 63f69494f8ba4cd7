using System;
using System.Net;
using System.Net.Sockets;

using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.fidelioPlugin.Properties;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;

using Xunit;

// The plug-in's settings and the front's registry are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.fidelioPlugin.Tests
{
    internal static class TestFront
    {
        /// <summary>
        /// Points the plug-in at this machine. Under Mono the settings do not come from the test
        /// assembly's .config, so they are set before a plug-in is made.
        /// </summary>
        public static void PointSettingsAt(int port)
        {
            Settings.Default["ServerFidelio"] = "127.0.0.1";
            Settings.Default["Port"] = port;
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Pays a new order as the front does, with the room dialog answered by the given room,
        /// or cancelled when it is null.
        /// </summary>
        public static void Pay(IPaymentProcessor processor, decimal sum, long? room, IPaymentDataContext context)
        {
            processor.Pay(sum, new Order(), null, Guid.NewGuid(), null, null, PluginContext.Operations, null, new RoomDialog(room), context);
        }

        public static void AssertFails(string message, Action operation)
        {
            Assert.Equal(message, Assert.Throws<PaymentActionFailedException>(operation).Message);
        }

        private sealed class RoomDialog : IViewManager
        {
            private readonly long? room;

            public RoomDialog(long? room)
            {
                this.room = room;
            }

            public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type, string initialValue)
            {
                return room == null ? null : new NumberInputDialogResult(room.Value);
            }
        }
    }
}
