// Stand-in for the SAP system, not SAP itself: it takes each call of the replacement connector
// (stubs/SapNco), one line of JSON a connection, and answers it with what its data holds under the
// function's name. It computes nothing of SAP's own and asks for no logon.
// SapServer.exe <port> <data-file> serves the data file, read anew for each call; a test starts the
// same class on a port, gives it its answers and reads the calls that it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SapStandIn
{
    public class SapServer
    {
        private readonly int port;
        private readonly Func<JObject> answers;
        private TcpListener listener;

        // Each call as received: {"function": name, "values": {...}}.
        public readonly List<JObject> Received = new List<JObject>();

        public Action<string> Log;

        public SapServer(int port, Func<JObject> answers)
        {
            this.port = port;
            this.answers = answers;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            // A test stops and starts the server on the same port.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start(listener);
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(object state)
        {
            var own = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = own.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                using (client)
                {
                    Answer(client.GetStream());
                }
            }
        }

        private void Answer(Stream stream)
        {
            var encoding = new UTF8Encoding(false);
            var writer = new StreamWriter(stream, encoding);
            JObject reply;
            try
            {
                JObject call = Parse(new StreamReader(stream, encoding).ReadLine());
                string name = (string)call["function"];
                lock (Received)
                {
                    Received.Add(call);
                }
                if (Log != null)
                {
                    Log(name + " " + call["values"].ToString(Formatting.None));
                }
                JToken answer = answers()[name];
                reply = answer == null
                    ? new JObject(new JProperty("error", "function module " + name + " not found"))
                    : new JObject(new JProperty("values", answer));
            }
            catch (Exception ex)
            {
                reply = new JObject(new JProperty("error", ex.Message));
            }
            writer.Write(reply.ToString(Formatting.None) + "\n");
            writer.Flush();
        }

        // Dates stay text, as they travel.
        public static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SapServer.exe <port> <data-file>");
                return 2;
            }
            var server = new SapServer(int.Parse(args[0]), () => Parse(File.ReadAllText(args[1])));
            server.Log = Console.WriteLine;
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
