using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZaldaNo.Utils
{
    class NetUtil
    {
        // Sends the message, which the caller ends with U+0004, and returns the reply without its
        // U+0004. A missing or closed socket is replaced by a new connection to the server at the
        // INI port. Returns "" when it cannot send or receive.
        public static string SendAndReceive(IPAddress serverIP, ref Socket socket, string message)
        {
            if (serverIP == null)
                return "";

            try
            {
                if (socket == null || !socket.Connected)
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(new IPEndPoint(serverIP, Convert.ToInt32(ConfigUtil.INI_VALUE_SERVER_PORT)));
                }
                socket.Send(Encoding.UTF8.GetBytes(message));

                MemoryStream reply = new MemoryStream();
                byte[] buffer = new byte[1];
                while (socket.Receive(buffer) == 1)
                {
                    if (buffer[0] == 4)
                        return Encoding.UTF8.GetString(reply.ToArray());
                    reply.WriteByte(buffer[0]);
                }
            }
            catch (SocketException)
            {
            }
            // A closed socket is replaced on the next call.
            socket.Close();
            return "";
        }
    }
}
