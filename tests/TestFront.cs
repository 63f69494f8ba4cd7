using System.Net;
using System.Net.Sockets;

using Resto.Front.Api.fidelioPlugin.Properties;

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
    }
}
