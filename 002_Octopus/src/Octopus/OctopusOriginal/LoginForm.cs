using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Joins an Octopus server: the user's name and the server's machine (this machine unless another is typed);
    /// OK logs in and opens the chat window (SGSClient). connectAsOctopusServer logs in as "Octopus Server" to the server
    /// of this machine, for the window that opened that server.
    /// </summary>
    public class LoginForm : Form
    {
        public Socket clientSocket;
        public string strName;
        public EndPoint epServer;
        readonly TextBox txtName, txtServer;

        public LoginForm()
        {
            Text = "Join Octopus Server";
            Size = new Size(320, 160);
            txtName = new TextBox { Location = new Point(100, 12), Width = 190, Text = Environment.UserName };
            txtServer = new TextBox { Location = new Point(100, 40), Width = 190, Text = Dns.GetHostName() };
            var btnOK = new Button { Text = "OK", Location = new Point(130, 75), DialogResult = DialogResult.OK };
            var btnCancel = new Button { Text = "Cancel", Location = new Point(215, 75), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Name", Location = new Point(10, 15) }, txtName,
                new Label { Text = "Server", Location = new Point(10, 43) }, txtServer, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += (s, e) =>
            {
                try
                {
                    Connect(txtName.Text, txtServer.Text);
                    new SGSClient { clientSocket = clientSocket, strName = strName, epServer = epServer }.Show(Owner);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Octopus Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
        }

        public void connectAsOctopusServer()
        {
            Connect("Octopus Server", Dns.GetHostName());
        }

        /// <summary>Logs in to the server on the named machine (its first IPv4 address).</summary>
        void Connect(string name, string server)
        {
            strName = name;
            IPAddress address = Dns.GetHostAddresses(server).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            epServer = new IPEndPoint(address, SGSserverForm.Port);
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            byte[] login = new Data { cmdCommand = Command.Login, strName = strName }.ToByte();
            clientSocket.SendTo(login, 0, login.Length, SocketFlags.None, epServer);
        }
    }
}
