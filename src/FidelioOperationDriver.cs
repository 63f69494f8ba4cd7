/*
 * Talks to a server that keeps guests by room number, over one TCP link, to post room charges and
 * refunds for a point of sale. Each message is an ASCII record of pipe-separated fields, framed by
 * start and end bytes. InitClient connects, and LinkStart and InitProtocol run the handshake;
 * Reinit runs those three in order whenever the client is null. ExecuteOperation gets the room
 * number, looks the guest up with GetGuest and then posts with PayCommand, all under m_socLock. A
 * timer pings the server under the same lock, and any failed send or read closes and nulls the
 * shared client so the next caller reconnects.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;

using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.fidelioPlugin
{
    /// <summary>
    /// Every method that talks to the server checks m_socClient first. Failures reach the host only
    /// as PaymentActionFailedException carrying a user-facing text from ResourceText.
    /// </summary>
    public sealed class FidelioOperationDriver : IDisposable
    {
        /// <summary>
        /// Null means there is no usable link. It is set only by a successful connect in
        /// InitClient, and cleared by InitClient itself, by a failed send or read, or by Dispose.
        /// </summary>
        private TcpClient m_socClient;

        // Held by the ping and by an operation for the whole of their talk with the server, so
        // neither reads the other's reply or loses its client midway.
        private readonly object m_socLock = new object();

        /// <summary>
        /// Subscription that drives the ping; disposing it stops further ticks.
        /// </summary>
        private readonly IDisposable m_pingTimer;

        public FidelioOperationDriver()
        {
            // Every two minutes, starting two minutes after construction, a ping runs on a timer
            // thread until Dispose.
            TimeSpan pingInterval = TimeSpan.FromMinutes(2);
            m_pingTimer = Observable.Timer(pingInterval, pingInterval).Subscribe(
                _ =>
                {
                    lock (m_socLock)
                    {
                        PingServer();
                    }
                });
        }

        /// <summary>
        /// Ping first reconnects if the link was dropped. A failed reconnect or send is logged and
        /// swallowed, so the timer never sees an exception.
        /// </summary>
        private void PingServer()
        {
            PluginContext.Log.Info("Ping server");

            if (m_socClient == null)
            {
                try
                {
                    // Reinit throws only when the server address or port is not configured, and
                    // that throw is caught below. A connect that fails does not throw; it just
                    // leaves m_socClient null.
                    Reinit();
                }
                catch (PaymentActionFailedException)
                {
                    PluginContext.Log.Info("Ping failed.");
                }
            }

            // Reinit leaves the client null when the connect fails or the server is not
            // configured, so the ping is skipped until the next tick.
            if (m_socClient == null)
            {
                return;
            }

            try
            {
                // The ping's reply is not read here. It stays in the socket until the next
                // SkipFlood drains it before a payment or lookup record.
                SendCmd(GetPingCommand());
                PluginContext.Log.Info("Ping done.");
            }
            catch (PaymentActionFailedException)
            {
                PluginContext.Log.Info("Ping failed.");
            }
        }

        /// <summary>
        /// Runs one charge (isPayment true) or one refund (false) of sum against a room. Every
        /// failure is thrown as PaymentActionFailedException, which is how the host learns the
        /// operation failed.
        /// </summary>
        public void ExecuteOperation(bool isPayment, decimal sum, Guid? orderId, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (orderId != null)
            {
                PluginContext.Log.InfoFormat($"Order id {orderId}, payment sum {sum}");
            }

            // PointOfSale is checked first, so a missing setting fails before the cashier is asked
            // for anything.
            if (string.IsNullOrEmpty(Properties.Settings.Default.PointOfSale))
            {
                PluginContext.Log.Error("No PointOfSale id configured.");
                throw new PaymentActionFailedException(ResourceText.AutFailed);
            }

            string roomNumber = string.Empty;

            if (isPayment)
            {
                // The dialog runs before the lock is taken, so pings go on while the cashier
                // types. A null result, or one that is not a number result, leaves roomNumber
                // empty and ends in NoRoomNumber.
                NumberInputDialogResult dialogResult = viewManager.ShowInputDialog(ResourceText.EnterRoomNumber, InputDialogTypes.Number, null) as NumberInputDialogResult;
                if (dialogResult != null)
                {
                    roomNumber = dialogResult.Number.ToString();
                }
            }
            else
            {
                // A refund reuses the room stored through SetRollbackData after a successful
                // payment, so the cashier is not asked again.
                roomNumber = context.GetRollbackData();
            }
            if (string.IsNullOrEmpty(roomNumber))
            {
                throw new PaymentActionFailedException(ResourceText.NoRoomNumber);
            }

            lock (m_socLock)
            {
                // A failed send or read since the last call may have dropped the link, so Reinit
                // makes one attempt to rebuild it. Reinit throws AutFailed if the server is not
                // configured.
                if (m_socClient == null)
                {
                    Reinit();
                }

                // Still null here means the connect itself failed.
                if (m_socClient == null)
                {
                    throw new PaymentActionFailedException(ResourceText.AutFailed);
                }

                // The guest is looked up for refunds too, so a refund also fails if the lookup no
                // longer finds a guest for the room.
                GuestInfo guest = GetGuest(roomNumber);

                if (isPayment)
                {
                    PayCommand(sum, guest, roomNumber);
                    // The room is stored only after PayCommand returns, so a rejected posting
                    // leaves nothing for a later refund.
                    context.SetRollbackData(roomNumber);
                }
                else
                {
                    // A refund is posted as a negative amount; for example, a sum of 12.50 goes
                    // out as TA-1250.
                    PayCommand(-sum, guest, roomNumber);
                }
            }
        }

        /// <summary>
        /// Sends one posting record. The posting counts as accepted only when the reply is a PA
        /// record that contains the success text; any other reply throws PayFailed. A failed send
        /// or read throws AutFailed from SendCmd or GetText instead.
        /// </summary>
        private void PayCommand(decimal sum, GuestInfo guest, string roomNumber)
        {
            // The amount is sent in hundredths: 12.50 becomes 1250. Math.Round on decimal rounds
            // halves to even, so 12.345 gives 1234.5, which becomes 1234.
            int amount = (int)Math.Round(sum * 100);
            // guest.Name goes in as a whole field with no prefix added by the template, because
            // GetGuest keeps the raw field text. The remaining fixed fields are sent unchanged on
            // every posting.
            string data = string.Format("PR|SO{0}|WS456|IDJOSH|RN{1}|G#{2}|{3}|TA{4}|" +
                                        "S18000|T12575|C#1234|CV2|ST4|DA{5}|TI{6}|P#1737|PMROOM|",
                                        Properties.Settings.Default.PointOfSale,
                                        roomNumber,
                                        guest.Booking,
                                        guest.Name,
                                        amount,
                                        GetDateString(),
                                        GetTime());
            
            // Passing true drains unread replies first, so the GetText that follows returns the
            // answer to this record rather than a leftover ping or handshake reply.
            SendCmd(data, true);

            string text = GetText();
            // The record type is read from characters 1 and 2, skipping the reply's first
            // character. A reply of two characters or fewer is rejected before Substring could
            // throw.
            if (text == null || text.Length <= 2
                || text.Substring(1, 2) != "PA"
                || !text.Contains("Command or request successful"))
            {
                throw new PaymentActionFailedException(ResourceText.PayFailed);
            }
        }

        /// <summary>
        /// Always drops the current client first, so a failed connect leaves no link at all. Throws
        /// AutFailed only for missing settings; a failed connect is logged and returns with
        /// m_socClient null.
        /// </summary>
        public void InitClient()
        {
            if (m_socClient != null)
            {
                m_socClient.Close();
                m_socClient = null;
            }

            // A port of 0 counts as unset.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ServerFidelio)
                || Properties.Settings.Default.Port == 0)
            {
                PluginContext.Log.Error("No setting connect server.");
                throw new PaymentActionFailedException(ResourceText.AutFailed);
            }

            PluginContext.Log.InfoFormat("Start initialize client {0}:{1}", Properties.Settings.Default.ServerFidelio, Properties.Settings.Default.Port);

            // The send and receive timeouts bound each blocking call. SkipFlood lowers the receive
            // timeout for a moment and then restores it.
            TcpClient tcpClient = new TcpClient
                                      {
                                          SendTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds, 
                                          ReceiveTimeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds
                                      };
            try
            {
                // IPAddress.Parse accepts only a literal IP address, so a host name throws here
                // and is handled like a failed connect.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.ServerFidelio), Properties.Settings.Default.Port);
                tcpClient.Connect(endPoint);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Warn(ex.ToString());
                tcpClient.Close();
                return;
            }

            // Assigned only after a successful connect, so other methods never see a client that
            // is not connected.
            m_socClient = tcpClient;
        }

        /// <summary>
        /// Only InitClient can stop Reinit, by throwing when the server is unconfigured. LinkStart
        /// and InitProtocol signal failure by returning false, which Reinit does not act on, so
        /// callers judge the link only by m_socClient.
        /// </summary>
        private void Reinit()
        {
            PluginContext.Log.Info("Reinit");
            InitClient();
            LinkStart();
            InitProtocol();
        }

        /// <summary>
        /// Sends the LD record stamped with the current date and time, and returns true only for an
        /// LS reply. A bad reply, or a failed send or read (which also drops the client), gives
        /// false rather than a throw. With no client, nothing is sent, the read returns null, and
        /// the result is false.
        /// </summary>
        public bool LinkStart()
        {
            try
            {
                string cmd = $"LD|DA{GetDateString()}|TI{GetTime()}|V#1.0|IFPO|";
                SendCmd(cmd);
                string text = GetText();
                return
                    text != null
                    && text.Length > 2
                    && text.Substring(1, 2) == "LS";
            }
            catch (PaymentActionFailedException )
            {
                return false;
            }
        }

        /// <summary>
        /// Sends seven LR records and a ping back to back, then reads once and returns true only
        /// for an LA reply. Any other replies left unread are drained by the next SkipFlood. Every
        /// exception is logged and turned into false.
        /// </summary>
        public bool InitProtocol()
        {
            try
            {
                string[] commands = new []
                                     {
                                         "LR|RIGI|FLDATIRNG#G+GNGLGVGGGSSFGAGDNPA0A1A2A3A4A5|"
                                         , "LR|RIGC|FLDATIRNROG#G+GNGLGVGGGSGAGDNPA0A1A2A3A4A5|"
                                         , "LR|RIGO|FLDATIRNG#GSSF|"
                                         , "LR|RIDR|FLDATI|"
                                         , "LR|RIPR|FLDATISOWSIDPIP#PTPMTAS1S2S3S4S5S6S7S8S9T1T2T3T4T5T6T7T8T9D1D2D3D4D5D6D7D8D9SCC#STG#GNRN|"
                                         , "LR|RIPA|FLDATISOWSIDP#ASCTG#GNRN|"
                                         , "LR|RIPL|FLDATISOWSIDP#PMG#GNRN|"
                                         , GetPingCommand()
                                     };
                foreach (string cmd in commands)
                {
                    SendCmd(cmd);
                }

                string text = GetText();
                return
                    text != null
                    && text.Length > 2
                    && text.Substring(1, 2) == "LA";
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The ping record carries only the date and time, and it also ends the InitProtocol batch.
        /// </summary>
        private static string GetPingCommand()
        {
            return $"LA|DA{GetDateString()}|TI{GetTime()}|";
        }

        /// <summary>
        /// Frames cmd between 0x02 and 0x03 bytes and sends it as ASCII, so characters outside
        /// ASCII go out as '?'. With no client it logs and returns without error, and the next
        /// GetText returns null. A failed send closes and nulls the client and throws AutFailed.
        /// </summary>
        private void SendCmd(string cmd, bool skipFlood = false)
        {
            if (m_socClient == null)
            {
                PluginContext.Log.Warn("No client connection.");
                return;
            }

            if (skipFlood)
            {
                SkipFlood();
            }

            try
            {
                PluginContext.Log.InfoFormat("-> {0}", cmd);
                
                string fullCmd = $"\x0002{cmd}\x0003";

                byte[] bytes = Encoding.ASCII.GetBytes(fullCmd);
                m_socClient.Client.Send(bytes);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Warn(ex.ToString());
                m_socClient.Close();
                m_socClient = null;
                throw new PaymentActionFailedException(ResourceText.AutFailed);
            }
        }

        /// <summary>
        /// Drains data the server sent earlier that nobody read. It reads with a 10 ms timeout
        /// until a read fails, then restores the original timeout. The caller must hold a non-null
        /// client. Each drained Receive counts as one line, even if it held several records.
        /// </summary>
        private void SkipFlood()
        {
            PluginContext.Log.Info("Skipping socket flood.");

            int originalReceiveTimeout = m_socClient.ReceiveTimeout;
            m_socClient.ReceiveTimeout = 10;

            int skipped = 0;
            string text;
            do
            {
                text = GetText(true);
                if (text != null)
                {
                    skipped++;
                }
            } while(text != null);

            m_socClient.ReceiveTimeout = originalReceiveTimeout;

            PluginContext.Log.InfoFormat($"Skipped socket flood. Lines '{skipped}'");
        }

        /// <summary>
        /// Returns the bytes of one Receive call, up to 1024, decoded as ASCII. A longer record is
        /// not joined, and two records that arrive together are not split. Returns null only when
        /// there is no client, or in silent mode when the read fails.
        /// </summary>
        private string GetText(bool silent = false)
        {
            if (m_socClient == null)
            {
                PluginContext.Log.Warn("No client connection.");
                return null;
            }

            try
            {
                byte[] buffer = new byte[1024];
                int bytes = m_socClient.Client.Receive(buffer);
                // No bytes means the server closed the connection, which counts as a failed read.
                if (bytes == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                char[] chars = new char[bytes];
                Encoding.ASCII.GetDecoder().GetChars(buffer, 0, bytes, chars, 0);
                string answer = new string(chars);
                PluginContext.Log.InfoFormat("<- {0}", answer);
                return answer;
            }
            catch (Exception ex)
            {
                // In silent mode a failed read just ends the drain and keeps the connection, so a
                // closed one fails the next read. Otherwise the connection is dropped and the
                // operation fails.
                if (silent)
                {
                    return null;
                }
                
                PluginContext.Log.Warn(ex.ToString());
                m_socClient.Close();
                m_socClient = null;
                throw new PaymentActionFailedException(ResourceText.AutFailed);
            }
        }

        /// <summary>
        /// Sends a lookup record for the trimmed room number and takes the booking and name from
        /// the last guest group in the reply. A short reply, or a PA reply saying the guest was not
        /// found, throws RoomFailed. A reply without PL throws PayFailed, and missing G# or GN
        /// fields throw GuestFailed.
        /// </summary>
        private GuestInfo GetGuest(string room)
        {
            string data = string.Format("PR|SO{0}|WS456|IDELI|PI{1}|DA{2}|TI{3}|P#1734|PMROOM|",
                                             Properties.Settings.Default.PointOfSale,
                                             room.Trim(),
                                             GetDateString(),
                                             GetTime());

            SendCmd(data, true);

            string text = GetText();
            // && binds tighter than ||, so a PA reply with any other text goes on to the PL check.
            if (text == null || text.Length <= 2 || text.Substring(1, 2) == "PA" && text.Contains("Guest not found") )
            {
                throw new PaymentActionFailedException(ResourceText.RoomFailed);
            }
            if (!text.Contains("PL"))
            {
                throw new PaymentActionFailedException(ResourceText.PayFailed);
            }

            // Only the last PL segment is parsed, so when a reply holds several PL groups the last
            // one wins.
            string[] postingLists = text.Split(new string[]
                                                 {
                                                     "PL"
                                                 }, StringSplitOptions.None);

            string lastPostingList = postingLists.Last();
            // The |GN and G# check looks at the whole reply, not just at lastPostingList.
            if (!text.Contains("|GN") || !text.Contains("G#"))
            {
                throw new PaymentActionFailedException(ResourceText.GuestFailed);
            }

            string[] guestParts = lastPostingList.Split(new string[]
                                                {
                                                    "G#"
                                                }, StringSplitOptions.None);

            // This is the text after the segment's last G#; when the segment has no G#, it is the
            // whole segment.
            string guestRecord = guestParts.Last();
            if (!guestRecord.Contains("|"))
            {
                throw new PaymentActionFailedException(ResourceText.GuestFailed);
            }

            string[] guestFields = guestRecord.Split('|');
            // At least three fields are required even though only two are used. For example,
            // "12345|GNSmith|RN101|" gives booking 12345 and name field GNSmith.
            if (guestFields.Length <= 2)
            {
                throw new PaymentActionFailedException(ResourceText.GuestFailed);
            }

            return new GuestInfo(guestFields[0], guestFields[1]);
        }
        
        /// <summary>
        /// Local time as HHmmss, for example 14:05:09 becomes 140509. Date and time are read from
        /// the clock separately, so near midnight they can belong to different days.
        /// </summary>
        private static string GetTime()
        {
            return DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// Local date with a two-digit year, then month and day.
        /// </summary>
        private static string GetDateString()
        {
            return DateTime.Now.ToString("yyMMdd");
        }

        /// <summary>
        /// Stops the ping timer and closes the socket.
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped first so no new ping starts. The lock then waits for any ping
            // or operation in progress before the client is closed.
            m_pingTimer.Dispose();
            lock (m_socLock)
            {
                if (m_socClient == null)
                {
                    return;
                }

                m_socClient.Close();
                m_socClient = null;
            }
        }

        /// <summary>
        /// Holds the booking and name fields exactly as cut from the lookup reply.
        /// </summary>
        private class GuestInfo
        {
            private readonly string _booking;
            public GuestInfo(string booking, string name)
            {
                _booking = booking;
                _name = name;
            }

            public string Booking => _booking;

            public string Name => _name;

            private readonly string _name;
        }
    }
}
