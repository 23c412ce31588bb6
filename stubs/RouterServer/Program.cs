// Stand-in for the router server that ZaldaNo talks to, which can't be had here. It keeps each
// router as one XML file, named after its router number, in the data folder given on the command
// line, and listens on 127.0.0.1 at the given port. Messages end with U+0004 both ways: a scan
// "label;symbology" is answered with that router's XML ("" when there is none), and a router's XML
// is stored, each location with an empty ID getting a new one, and answered as stored.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace RouterServer
{
    public class Program
    {
        static readonly object storeLock = new object();

        // Usage: RouterServer.exe DATA_FOLDER PORT
        public static void Main(string[] args)
        {
            string dataDir = args[0];
            TcpListener listener = new TcpListener(IPAddress.Loopback, Convert.ToInt32(args[1]));
            listener.Start();
            Console.WriteLine("Router server on " + listener.LocalEndpoint + ", routers in " + Path.GetFullPath(dataDir));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, dataDir)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client, string dataDir)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                string message;
                while ((message = ReadMessage(stream)) != null)
                {
                    string reply;
                    lock (storeLock)
                        reply = message.TrimStart().StartsWith("<") ? Store(dataDir, message) : Find(dataDir, message.Split(';')[0]);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply + '\u0004');
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        // The message up to its U+0004, or null when the client has closed the connection.
        static string ReadMessage(NetworkStream stream)
        {
            MemoryStream message = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != 4)
            {
                if (b < 0)
                    return null;
                message.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(message.ToArray());
        }

        static string Find(string dataDir, string label)
        {
            string path = Path.Combine(dataDir, label + ".xml");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        static string Store(string dataDir, string xml)
        {
            XmlDocument router = new XmlDocument();
            router.LoadXml(xml);
            foreach (XmlNode id in router.SelectNodes("/ROUTER/ROUTERLOCS/ROUTERLOC/ID"))
                if (id.InnerText.Trim() == "")
                    id.InnerText = Guid.NewGuid().ToString("N");
            string label = router.SelectSingleNode("/ROUTER/ROUTERHEADER/ROUT_NO").InnerText.Trim();
            router.Save(Path.Combine(dataDir, label + ".xml"));
            return Find(dataDir, label);
        }
    }
}
