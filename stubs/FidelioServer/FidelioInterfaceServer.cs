// Stand-in for the hotel system's Fidelio interface server, which cannot be had here. It listens on
// 127.0.0.1, takes its in-house guests from rooms.txt, answers the STX…ETX framed records that the
// plug-in sends, books postings to the rooms, and prints each record it receives and sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FidelioServer
{
    public sealed class Room
    {
        public Room(string number, string booking, string guestName, bool noPost)
        {
            Number = number;
            Booking = booking;
            GuestName = guestName;
            NoPost = noPost;
        }

        public string Number { get; }

        public string Booking { get; }

        public string GuestName { get; }

        public bool NoPost { get; }

        /// <summary>
        /// The sum booked to the room, in minor units.
        /// </summary>
        public long Balance { get; set; }
    }

    public sealed class FidelioInterfaceServer
    {
        private const char Stx = '\x0002';

        private const char Etx = '\x0003';

        private readonly Dictionary<string, Room> rooms;

        private readonly List<TcpClient> connections = new List<TcpClient>();

        private TcpListener listener;

        public FidelioInterfaceServer(int port, IEnumerable<Room> rooms)
        {
            Port = port;
            this.rooms = rooms.ToDictionary(room => room.Number);
        }

        /// <summary>
        /// The port listened on; 0 before the first start takes a free one.
        /// </summary>
        public int Port { get; private set; }

        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5001;
            FidelioInterfaceServer server = new FidelioInterfaceServer(port, LoadRooms(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rooms.txt")));
            server.Start();
            Console.WriteLine("Fidelio interface listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// One occupied room a line: number, booking, guest name and NP for no posting; # comments.
        /// </summary>
        public static IEnumerable<Room> LoadRooms(string path)
        {
            return File.ReadAllLines(path)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(words => new Room(words[0], words[1], words[2], words.Length > 3 && words[3] == "NP"))
                .ToList();
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            // A restart binds the same port while the closed connections wait out their time.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start(listener);
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (connections)
            {
                connections.ForEach(connection => connection.Close());
                connections.Clear();
            }
        }

        private void Accept(object state)
        {
            TcpListener acceptor = (TcpListener)state;
            try
            {
                while (true)
                {
                    TcpClient connection = acceptor.AcceptTcpClient();
                    lock (connections)
                    {
                        connections.Add(connection);
                    }

                    new Thread(Serve) { IsBackground = true }.Start(connection);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // Stop closed the listener.
            }
        }

        private void Serve(object state)
        {
            TcpClient connection = (TcpClient)state;
            StringBuilder record = null;
            byte[] buffer = new byte[1024];
            try
            {
                NetworkStream stream = connection.GetStream();
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, read))
                    {
                        if (c == Stx)
                        {
                            record = new StringBuilder();
                        }
                        else if (c == Etx && record != null)
                        {
                            Console.WriteLine("<- {0}", record);
                            string answer = Answer(record.ToString());
                            record = null;
                            if (answer != null)
                            {
                                Console.WriteLine("-> {0}", answer);
                                byte[] bytes = Encoding.ASCII.GetBytes(Stx + answer + Etx);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        else
                        {
                            record?.Append(c);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The connection was closed by the plug-in or by Stop.
            }
            finally
            {
                connection.Close();
                lock (connections)
                {
                    connections.Remove(connection);
                }
            }
        }

        /// <summary>
        /// The answer to one record, or null for a record that gets none.
        /// </summary>
        private string Answer(string record)
        {
            string[] parts = record.Split('|');
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string part in parts.Skip(1).Where(part => part.Length >= 2))
            {
                fields[part.Substring(0, 2)] = part.Substring(2);
            }

            string Field(string id) => fields.TryGetValue(id, out string value) ? value : string.Empty;
            string stamp = $"DA{DateTime.Now:yyMMdd}|TI{DateTime.Now:HHmmss}|";
            string request = $"SO{Field("SO")}|WS{Field("WS")}|ID{Field("ID")}|P#{Field("P#")}|";

            switch (parts[0])
            {
                case "LD":
                    return "LS|" + stamp;
                case "LA":
                    return "LA|" + stamp;
                case "PR" when fields.ContainsKey("TA"):
                    return "PA|" + stamp + request + Post(Field("RN"), Field("G#"), long.Parse(Field("TA")))
                           + $"|G#{Field("G#")}|GN{Field("GN")}|RN{Field("RN")}|";
                case "PR":
                    Room guestRoom = FindRoom(Field("PI"));
                    return guestRoom == null
                               ? "PA|" + stamp + request + $"ASNG|CTGuest not found|RN{Field("PI")}|"
                               : "PL|" + stamp + request + $"PM{Field("PM")}|G#{guestRoom.Booking}|GN{guestRoom.GuestName}|RN{guestRoom.Number}|";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Books the sum to the room when that booking holds it and its guest allows posting, and
        /// gives the AS and CT fields of the answer.
        /// </summary>
        private string Post(string roomNumber, string booking, long sum)
        {
            Room room = FindRoom(roomNumber);
            if (room == null || room.Booking != booking)
            {
                return "ASNG|CTGuest not found";
            }

            if (room.NoPost)
            {
                return "ASNP|CTPosting not allowed";
            }

            lock (room)
            {
                room.Balance += sum;
                Console.WriteLine("Posted {0} to room {1}, booking {2}; balance {3}", Money(sum), room.Number, room.Booking, Money(room.Balance));
            }

            return "ASOK|CTCommand or request successful";
        }

        private Room FindRoom(string number)
        {
            rooms.TryGetValue(number, out Room room);
            return room;
        }

        private static string Money(long minorUnits)
        {
            return (minorUnits / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
