/*
 * Answers BOOTP requests on UDP port 67 with a broadcast reply that gives the device a fixed
 * client IP address, the server address and a boot file name. The constructor binds the socket to
 * the host address. Start stores the file name and begins an asynchronous receive, and
 * ReceiveCallback starts the next receive after each datagram until RequestStop sets the stop flag
 * and closes the socket. HandleBootpRequest copies the transaction ID, seconds and MAC into
 * instance fields, and SendBootpReply then echoes them back. Callers learn of failures only
 * through the BootPStatus event, which is raised on the receive thread while the shared lock is
 * held.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;

namespace MelneDex
{
	public class BootPStatusEventArgs : EventArgs
	{
		public String	statusMsg;	// The status text
		public StatusMode status;	// success, info or failed

		public BootPStatusEventArgs(StatusMode status, string statusMsg)
		{
			this.status = status;
			this.statusMsg = statusMsg;
		}
	}
	
	public class BootPServer
	{
		/// <summary>
		/// BOOTP op codes taken from the first byte of a packet; BOOTREPLY gets the value 2 because
		/// it follows BOOTREQUEST.
		/// </summary>
		private enum Opcodes
		{
			BOOTREQUEST = 1,
			BOOTREPLY
		}

		/// <summary>
		/// Requests arrive on port 67, and replies go to port 68 on the client.
		/// </summary>
		private const int SERVER_PORT = 67;
		private const int CLIENT_PORT = 68;
		/// <summary>
		/// In BOOTP, hardware type 1 with a six-byte address means Ethernet.
		/// </summary>
		private const int BOOTSTRAP_HARDWARE_TYPE = 1;
		private const int BOOTSTRAP_HARDWARE_LENGTH = 6;
		private const int BOOTSTRAP_HOPS = 0;

		/// <summary>
		/// This lock is static, so it serializes receive callbacks and RequestStop across every
		/// instance.
		/// </summary>
		private static readonly object locker = new object();
		private static bool __running;
		private string __clientIpAddress;
		private string __hostIpAddress;
		private string __fileName;

		/// <summary>
		/// HandleBootpRequest fills these and SendBootpReply reads them, so the reply echoes the
		/// request that triggered it.
		/// </summary>
		private byte[] clientTransID = new byte[4];
		private byte[] clientMAC = new byte[6];
		private byte[] clientSeconds = new byte[2];

		/// <summary>
		/// These fields are static, so constructing another BootPServer replaces the socket, state
		/// and limits used by every instance, including by RequestStop.
		/// </summary>
		static UdpClient server;
		IPEndPoint ipEndPoint;
		static UdpState udpState;
		/// <summary>
		/// These hold the inclusive range for the digit read from a request's server host name.
		/// </summary>
		static int blLowLimit;
		static int blHighLimit;
		private static volatile bool _shouldStop;
		
		public static bool Running
		{
			get { return __running; }
			set { __running = value; }
		}

		public string ClientIpAddress
		{
			get { return __clientIpAddress; }
			set { __clientIpAddress = value; }
		}

		public string HostIpAddress
		{
			get { return __hostIpAddress; }
			set { __hostIpAddress = value; }
		}

		public string FileName
		{
			get { return __fileName; }
			set { __fileName = value; }
		}

		public BootPServer(string clientIpAddress, string hostIpAddress)
		{
			Initialize(clientIpAddress, hostIpAddress);
		}

		/// <summary>
		/// The argument must be a string or null, because anything else makes the cast throw. A
		/// call while Running is ignored and keeps the earlier file name.
		/// </summary>
		public void Start(object fileName)
		{
			if (Running)
				return;

				FileName = (String)fileName;
				Running = true;
				server.BeginReceive(ReceiveCallback, udpState);
		}

		/// <summary>
		/// The range is shared by all instances, and the next constructor call resets it to
		/// 0..1000000.
		/// </summary>
		public static void SetBLLimit(int lowerLimit, int higherLimit)
		{
			blLowLimit = lowerLimit;
			blHighLimit = higherLimit;
		}

		/// <summary>
		/// Closing the socket completes the pending receive. ReceiveCallback then runs once more,
		/// sees the flag, suppresses the resulting error and clears Running.
		/// </summary>
		public static void RequestStop()
		{
			lock (locker)
			{
				_shouldStop = true;
				server.Close();
			}
		}

		#region Initialization

		private void Initialize(string clientIpAddress, string hostIpAddress)
		{
			_shouldStop = false;
			// IPAddress.Parse throws on malformed text, so construction fails before any socket is
			// created.
			ipEndPoint = new IPEndPoint(IPAddress.Parse(hostIpAddress), SERVER_PORT);
			server = new UdpClient(ipEndPoint);
			ClientIpAddress = clientIpAddress;
			HostIpAddress = hostIpAddress;

			udpState = new UdpState();
			udpState.server = server;

			// The default range is wide enough that in practice any single digit passes.
			blLowLimit = 0;
			blHighLimit = 1000000;
		}

		#endregion

		#region Udp Async

		private void ReceiveCallback(IAsyncResult ar)
		{
			lock (locker)
			{
				if (Running)
				{
					try
					{
						UdpClient server = ((UdpState)(ar.AsyncState)).server;
						IPEndPoint packetIpEndPoint = ((UdpState)(ar.AsyncState)).ipEndPoint;
						// EndReceive throws once the socket has been closed; with the stop flag
						// set, the catch below swallows that exception.
						Byte[] receivedBytes = server.EndReceive(ar, ref packetIpEndPoint);

						if (!_shouldStop)
						{
							// Only a BOOTREQUEST op code is handled; replies and other values fall
							// to the default case and are dropped.
							Opcodes opCode = (Opcodes)(receivedBytes[0]);
                            switch (opCode)
                            {
							    case Opcodes.BOOTREQUEST:
								    HandleBootpRequest(receivedBytes, packetIpEndPoint);
								    break;
                                default:
                                    break;
                            }
						}
					}
					catch (Exception err)
					{
						if (!_shouldStop)
							OnBootPStatus(new BootPStatusEventArgs(StatusMode.Failed, err.Message));
					}

					// Starting one new receive per callback keeps exactly one receive outstanding.
					// After a stop, the socket is closed and Running is cleared instead.
					if (_shouldStop)
					{
						server.Close();
						Running = false;
					}
					else
					{
						server.BeginReceive(ReceiveCallback, udpState);
					}
				}
			}
		}

		/// <summary>
		/// The digit used for the version check comes from the request's server host name field.
		/// Requests without the expected marker text are ignored silently. Requests with the marker
		/// but a digit outside the range get a warning and no reply.
		/// </summary>
		private void HandleBootpRequest(Byte[] data, IPEndPoint endpoint)
		{
            int bLNumber = 0;
            int lowLimit = blLowLimit;
            int highLimit = blHighLimit;
            // The one-element array holds the default char, so the host name is split at NUL
            // bytes.
            char[] separator = new char[1];
            // Bytes 44 to 107 form the 64-byte server host name field of the request.
            String serverHostName = Encoding.ASCII.GetString(data, 44, 64);
			try
            {
                String[] hostNameParts = serverHostName.Split(separator);
                // The first character after the first NUL is parsed as one digit: the marker text,
                // a NUL and then '3' gives 3. If there is no NUL, or that part is empty or not a
                // digit, the catch widens the range and bLNumber stays 0, so the request is
                // accepted.
                bLNumber = int.Parse(hostNameParts[1].Substring(0, 1));
        	}
			catch
			{
				lowLimit = 0;
				highLimit = 1000000;
			}

			if (serverHostName.IndexOf("stellaris") > -1 && bLNumber >= lowLimit && bLNumber <= highLimit)
			{
				// The transaction ID (bytes 4-7), seconds (8-9) and first six hardware-address
				// bytes (28-33) are kept for the reply.
				clientTransID[0] = data[4];
				clientTransID[1] = data[5];
				clientTransID[2] = data[6];
				clientTransID[3] = data[7];

				clientSeconds[0] = data[8];
				clientSeconds[1] = data[9];

				clientMAC[0] = data[28];
				clientMAC[1] = data[29];
				clientMAC[2] = data[30];
				clientMAC[3] = data[31];
				clientMAC[4] = data[32];
				clientMAC[5] = data[33];

				SendBootpReply();
			}
			else if (serverHostName.IndexOf("stellaris") > -1)
			{
				if (bLNumber < lowLimit || bLNumber > highLimit)
				{
					OnBootPStatus(new BootPStatusEventArgs(StatusMode.Failed, "Warning! Incompatible firmware version"));
				}
			}
		}

		/// <summary>
		/// Builds the fixed 300-byte BOOTP reply: 236 bytes of header fields, then a 64-byte vendor
		/// area that stays zero. The flags, client address and gateway fields are zero as well.
		/// </summary>
		private void SendBootpReply()
		{
			byte[] data = new byte[300];

			data[0] = (byte)Opcodes.BOOTREPLY;
			data[1] = BOOTSTRAP_HARDWARE_TYPE;
			data[2] = BOOTSTRAP_HARDWARE_LENGTH;
			data[3] = BOOTSTRAP_HOPS;
			
			//TransID
			data[4] = clientTransID[0];
			data[5] = clientTransID[1];
			data[6] = clientTransID[2];
			data[7] = clientTransID[3];

			//Seconds
			data[8] = clientSeconds[0];
			data[9] = clientSeconds[1];

			//Reserved
			data[10] = 0;
			data[11] = 0;

			//Client IP Address
			data[12] = 0;
			data[13] = 0;
			data[14] = 0;
			data[15] = 0;

			//Your IP Address
			char[] charArray = new char[] { '.' };
			// Text that is not four values from 0 to 255 throws here. For example, "10.0.0" fails
			// on the fourth index and "256" overflows, and ReceiveCallback reports the exception
			// as a Failed status.
			string[] clientOctet = ClientIpAddress.Split(charArray, 4);
			data[16] = Convert.ToByte(clientOctet[0]);
			data[17] = Convert.ToByte(clientOctet[1]);
			data[18] = Convert.ToByte(clientOctet[2]);
			data[19] = Convert.ToByte(clientOctet[3]);

			//Server IP Address
			string[] hostOctet = HostIpAddress.Split(charArray, 4);
			data[20] = Convert.ToByte(hostOctet[0]);
			data[21] = Convert.ToByte(hostOctet[1]);
			data[22] = Convert.ToByte(hostOctet[2]);
			data[23] = Convert.ToByte(hostOctet[3]);

			//Gateway IP Address
			data[24] = 0;
			data[25] = 0;
			data[26] = 0;
			data[27] = 0;

			//Client MAC
			data[28] = clientMAC[0];
			data[29] = clientMAC[1];
			data[30] = clientMAC[2];
			data[31] = clientMAC[3];
			data[32] = clientMAC[4];
			data[33] = clientMAC[5];

			//Reserved
			for (int k = 34; k < 44; k++)
				data[k] = 0;
			//Server Host Name
			data[44] = (byte)'s';
			data[45] = (byte)'t';
			data[46] = (byte)'e';
			data[47] = (byte)'l';
			data[48] = (byte)'l';
			data[49] = (byte)'a';
			data[50] = (byte)'r';
			data[51] = (byte)'i';
			data[52] = (byte)'s';
			for (int k = 53; k < 108; k++)
				data[k] = 0;

			//Bootfile Name
			byte[] fileNameBytes = Encoding.ASCII.GetBytes(FileName);
			// At most 128 bytes of the name fit the boot file field at offset 108. Longer names
			// are cut, and shorter ones leave the array's zero padding.
			for (int i = 0; i < fileNameBytes.Length && i < 128; ++i)
			{
				data[108 + i] = fileNameBytes[i];
			}

			// The reply is broadcast because the client has no IP address yet.
			IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, CLIENT_PORT);
			server.Send(data, 300, endPoint);
		}

		/// <summary>
		/// Returns each character's code as lower-case hex, for example "A1" gives "4131". Codes of
		/// 256 or more produce more than two digits, so the output cannot be split back into
		/// characters by position.
		/// </summary>
		public string ConvertToHex(string asciiString)
		{
			string hex = string.Empty;
			foreach (char c in asciiString)
			{
				int tmp = c;
				hex += String.Format("{0:x2}", Convert.ToUInt32(tmp.ToString()));
			}
			return hex;
		}

		#endregion

		#region Events

		public delegate void BootPStatusEventHandler
					(object sender, BootPStatusEventArgs args);

		public event BootPStatusEventHandler BootPStatus;

		/// <summary>
		/// Runs on the receive callback's thread while the shared lock is held; with no
		/// subscribers, the message is dropped.
		/// </summary>
		public virtual void OnBootPStatus(BootPStatusEventArgs args)
		{
			if (BootPStatus != null)
				BootPStatus(this, args);
		}

		#endregion
	}
}
