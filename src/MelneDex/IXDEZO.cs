using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MelneDex
{
	/// <summary>
	/// The AT command link to the IXDEZO device over TCP. Each command ends with a CR and is
	/// answered with OK or ERROR.
	/// </summary>
	public class IXDEZO
	{
		private const int CONNECT_TIMEOUT = 2000;
		private const int REPLY_TIMEOUT = 5000;

		private TcpClient client;

		/// <summary>
		/// Opens the connection. Returns false when nothing answers within CONNECT_TIMEOUT.
		/// </summary>
		public bool Connect(string ipAddress, int port)
		{
			Close();
			client = new TcpClient();
			try
			{
				IAsyncResult result = client.BeginConnect(ipAddress, port, null, null);
				if (result.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT) && client.Connected)
				{
					client.EndConnect(result);
					return true;
				}
			}
			catch (SocketException)
			{
			}

			Close();
			return false;
		}

		public bool SendAtCommand(string command)
		{
			return SendAtCommand(command, true);
		}

		/// <summary>
		/// Writes the command and reads the reply until it holds OK or ERROR, or REPLY_TIMEOUT
		/// passes. Returns true only for OK. The connection is closed afterwards unless close is
		/// false, so that a login keeps it open for the command that follows.
		/// </summary>
		public bool SendAtCommand(string command, bool close)
		{
			string reply = string.Empty;
			try
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = REPLY_TIMEOUT;
				byte[] data = Encoding.ASCII.GetBytes(command);
				stream.Write(data, 0, data.Length);

				byte[] buffer = new byte[256];
				int count;
				while (reply.IndexOf("OK") == -1 && reply.IndexOf("ERROR") == -1
					&& (count = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					reply += Encoding.ASCII.GetString(buffer, 0, count);
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (close)
				{
					Close();
				}
			}

			return reply.IndexOf("OK") != -1;
		}

		private void Close()
		{
			if (client != null)
			{
				client.Close();
				client = null;
			}
		}
	}
}
