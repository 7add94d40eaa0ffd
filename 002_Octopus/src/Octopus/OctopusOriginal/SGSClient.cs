using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// The chat window of a client that logged in to an Octopus server: it asks for the names present, shows what the
    /// server relays, sends the typed messages, and logs out when it closes.
    /// </summary>
    public class SGSClient : Form
    {
        public Socket clientSocket;
        public string strName;
        public EndPoint epServer;
        readonly byte[] byteData = new byte[4096];
        readonly TextBox txtChatBox, txtMessage;
        readonly ListBox lstChatters;

        public SGSClient()
        {
            Text = "Octopus Server Chat";
            Size = new Size(500, 360);
            lstChatters = new ListBox { Dock = DockStyle.Right, Width = 120 };
            txtChatBox = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            txtMessage = new TextBox { Dock = DockStyle.Bottom };
            var btnSend = new Button { Text = "Send", Dock = DockStyle.Bottom };
            Controls.AddRange(new Control[] { txtChatBox, lstChatters, txtMessage, btnSend });
            AcceptButton = btnSend;
            btnSend.Click += (s, e) => { Send(Command.Message, txtMessage.Text); txtMessage.Text = null; };
            Load += (s, e) => { Send(Command.List, null); BeginReceive(); };
            FormClosing += (s, e) => { Send(Command.Logout, null); clientSocket.Close(); };
        }

        void Send(Command command, string message)
        {
            byte[] data = new Data { cmdCommand = command, strName = strName, strMessage = message }.ToByte();
            clientSocket.SendTo(data, 0, data.Length, SocketFlags.None, epServer);
        }

        void BeginReceive()
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            clientSocket.BeginReceiveFrom(byteData, 0, byteData.Length, SocketFlags.None, ref from, OnReceive, null);
        }

        void OnReceive(IAsyncResult ar)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            try { clientSocket.EndReceiveFrom(ar, ref from); }
            catch (ObjectDisposedException) { return; }
            var msg = new Data(byteData);
            BeginInvoke(new Action(() =>
            {
                switch (msg.cmdCommand)
                {
                    case Command.Login: lstChatters.Items.Add(msg.strName); break;
                    case Command.Logout: lstChatters.Items.Remove(msg.strName); break;
                    case Command.List:
                        lstChatters.Items.AddRange(msg.strMessage.Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries));
                        txtChatBox.AppendText("<<<" + strName + " has joined the room>>>\r\n");
                        return;
                }
                txtChatBox.AppendText(msg.strMessage + "\r\n");
            }));
            BeginReceive();
        }
    }
}
