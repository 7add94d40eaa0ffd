using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// A message between the Octopus server and its clients: the command, the sender's name and the text, in one
    /// datagram (command, then the lengths and UTF-8 bytes of name and text).
    /// </summary>
    internal class Data
    {
        public Command cmdCommand = Command.Null;
        public string strName;
        public string strMessage;

        public Data() { }

        public Data(byte[] data)
        {
            cmdCommand = (Command)BitConverter.ToInt32(data, 0);
            int nameLength = BitConverter.ToInt32(data, 4);
            int messageLength = BitConverter.ToInt32(data, 8);
            strName = nameLength > 0 ? Encoding.UTF8.GetString(data, 12, nameLength) : null;
            strMessage = messageLength > 0 ? Encoding.UTF8.GetString(data, 12 + nameLength, messageLength) : null;
        }

        public byte[] ToByte()
        {
            byte[] name = strName == null ? new byte[0] : Encoding.UTF8.GetBytes(strName);
            byte[] message = strMessage == null ? new byte[0] : Encoding.UTF8.GetBytes(strMessage);
            return BitConverter.GetBytes((int)cmdCommand).Concat(BitConverter.GetBytes(name.Length))
                .Concat(BitConverter.GetBytes(message.Length)).Concat(name).Concat(message).ToArray();
        }
    }

    /// <summary>
    /// The Octopus server others join: it receives the clients' datagrams on its port on this machine, keeps the list
    /// of clients that logged in, and relays each message (and each join and leave) to all of them; List answers the
    /// names of those present. Its window shows what happens.
    /// </summary>
    public class SGSserverForm : Form
    {
        public const int Port = 4520;
        struct ClientInfo
        {
            public EndPoint endpoint;
            public string strName;
        }

        readonly List<ClientInfo> clientList = new List<ClientInfo>();
        readonly Socket serverSocket;
        readonly byte[] byteData = new byte[4096];
        readonly TextBox txtLog;

        public SGSserverForm()
        {
            Text = "Octopus Server";
            Size = new Size(400, 300);
            txtLog = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            Controls.Add(txtLog);
            FormClosing += (s, e) => serverSocket.Close();

            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            serverSocket.Bind(new IPEndPoint(IPAddress.Any, Port));
            BeginReceive();
        }

        void BeginReceive()
        {
            EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);
            serverSocket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref epSender, OnReceive, null);
        }

        void OnReceive(IAsyncResult ar)
        {
            EndPoint epSender = new IPEndPoint(IPAddress.Any, 0);
            try { serverSocket.EndReceiveFrom(ar, ref epSender); }
            catch (ObjectDisposedException) { return; }
            var msgReceived = new Data(byteData);
            var msgToSend = new Data { cmdCommand = msgReceived.cmdCommand, strName = msgReceived.strName };
            switch (msgReceived.cmdCommand)
            {
                case Command.Login:
                    clientList.Add(new ClientInfo { endpoint = epSender, strName = msgReceived.strName });
                    msgToSend.strMessage = "<<<" + msgReceived.strName + " has joined the room>>>";
                    break;
                case Command.Logout:
                    clientList.RemoveAll(c => c.endpoint.Equals(epSender));
                    msgToSend.strMessage = "<<<" + msgReceived.strName + " has left the room>>>";
                    break;
                case Command.Message:
                    msgToSend.strMessage = msgReceived.strName + ": " + msgReceived.strMessage;
                    break;
                case Command.List:
                    msgToSend.strName = null;
                    msgToSend.strMessage = string.Join("*", clientList.Select(c => c.strName)) + "*";
                    byte[] list = msgToSend.ToByte();
                    serverSocket.SendTo(list, 0, list.Length, SocketFlags.None, epSender);
                    break;
            }
            if (msgToSend.cmdCommand != Command.List)
            {
                byte[] message = msgToSend.ToByte();
                foreach (ClientInfo client in clientList)
                    if (!client.endpoint.Equals(epSender) || msgToSend.cmdCommand != Command.Login)
                        serverSocket.SendTo(message, 0, message.Length, SocketFlags.None, client.endpoint);
                Log(msgToSend.strMessage);
            }
            BeginReceive();
        }

        void Log(string line)
        {
            if (IsHandleCreated) BeginInvoke(new Action(() => txtLog.AppendText(line + "\r\n")));
            else txtLog.AppendText(line + "\r\n");
        }
    }
}
