// Stand-in for the IXDEZO device, which these machines lack; not part of the loader. It answers the
// loader's AT commands over TCP, then acts as the device's bootloader: it asks for its image over
// BOOTP and downloads it over TFTP, writing it to the -out folder. Run it on loopback only, inside
// a network namespace of its own (see stubs/start.sh).
//
// Options: -port N (AT port, 8080), -host IP (the loader, 127.0.0.1), -password PW (AT*AMRFWU needs
// an accepted AT*AMLI first), -bootloader N (2), -rescue (starts in the bootloader and goes back to
// it after each download), -out DIR (.).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IxdezoDevice
{
    internal static class Device
    {
        private static int atPort = 8080;
        private static IPAddress host = IPAddress.Loopback;
        private static string password;
        private static int bootloader = 2;
        private static bool rescue;
        private static string outDir = ".";
        private static TcpListener listener;

        private static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-port": atPort = int.Parse(args[++i]); break;
                    case "-host": host = IPAddress.Parse(args[++i]); break;
                    case "-password": password = args[++i]; break;
                    case "-bootloader": bootloader = int.Parse(args[++i]); break;
                    case "-rescue": rescue = true; break;
                    case "-out": outDir = args[++i]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            while (true)
            {
                if (!rescue)
                {
                    ServeAtCommands();
                }

                string fileName;
                IPAddress server = RequestBoot(out fileName);
                Download(server, fileName);
            }
        }

        // Answers AT commands until AT*AMRFWU=n is accepted, which restarts into the bootloader.
        private static void ServeAtCommands()
        {
            if (listener == null)
            {
                listener = new TcpListener(IPAddress.Loopback, atPort);
                listener.Start();
                Log("AT commands on 127.0.0.1:" + atPort);
            }

            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    bool loggedIn = false;
                    string line = string.Empty;
                    int b;
                    while ((b = stream.ReadByte()) != -1)
                    {
                        if (b != '\r')
                        {
                            line += (char)b;
                            continue;
                        }

                        string command = line.Trim();
                        line = string.Empty;
                        bool ok = true;
                        if (command.StartsWith("AT*AMLI="))
                        {
                            ok = loggedIn = password != null && command.Substring(8) == password;
                        }
                        else if (command.StartsWith("AT*AMRFWU="))
                        {
                            ok = password == null || loggedIn;
                        }

                        Log(command + " -> " + (ok ? "OK" : "ERROR"));
                        byte[] reply = Encoding.ASCII.GetBytes(ok ? "OK\r\n" : "ERROR\r\n");
                        stream.Write(reply, 0, reply.Length);
                        if (ok && command.StartsWith("AT*AMRFWU="))
                        {
                            return;
                        }
                    }
                }
            }
        }

        // Sends a BOOTREQUEST to the loader once a second until its BOOTREPLY comes back, and returns
        // the server address and the boot file name that it names.
        private static IPAddress RequestBoot(out string fileName)
        {
            byte[] request = new byte[300];
            request[0] = 1;
            request[1] = 1;
            request[2] = 6;
            byte[] xid = new byte[4];
            new Random().NextBytes(xid);
            Array.Copy(xid, 0, request, 4, 4);
            byte[] mac = { 0x02, 0x00, 0x00, 0x12, 0x34, 0x56 };
            Array.Copy(mac, 0, request, 28, 6);
            byte[] tag = Encoding.ASCII.GetBytes("stellaris\0" + bootloader);
            Array.Copy(tag, 0, request, 44, tag.Length);

            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 68)))
            {
                udp.Client.ReceiveTimeout = 1000;
                Log("bootloader " + bootloader + ": BOOTREQUEST to " + host + ":67");
                while (true)
                {
                    udp.Send(request, request.Length, new IPEndPoint(host, 67));
                    DateTime until = DateTime.Now.AddSeconds(1);
                    while (DateTime.Now < until)
                    {
                        byte[] reply;
                        try
                        {
                            IPEndPoint from = null;
                            reply = udp.Receive(ref from);
                        }
                        catch (SocketException)
                        {
                            break;
                        }

                        if (reply.Length >= 300 && reply[0] == 2 && reply[4] == request[4] && reply[5] == request[5]
                            && reply[6] == request[6] && reply[7] == request[7])
                        {
                            int end = Array.IndexOf(reply, (byte)0, 108);
                            fileName = Encoding.ASCII.GetString(reply, 108, (end < 0 ? 300 : end) - 108);
                            IPAddress server = new IPAddress(new[] { reply[20], reply[21], reply[22], reply[23] });
                            Log("BOOTREPLY: server " + server + ", file " + fileName);
                            return server;
                        }
                    }
                }
            }
        }

        // Reads the file over TFTP, acknowledging each block to its sender, and writes it to the
        // -out folder. A block of under 512 bytes ends it.
        private static void Download(IPAddress server, string fileName)
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (MemoryStream image = new MemoryStream())
            {
                udp.Client.ReceiveTimeout = 15000;
                byte[] request = Encoding.ASCII.GetBytes("\0\u0001" + fileName + "\0octet\0");
                udp.Send(request, request.Length, new IPEndPoint(server, 69));
                int expected = 1;
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] data;
                    try
                    {
                        data = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        Log("TFTP: no data for " + fileName + ", giving up");
                        return;
                    }

                    if (data.Length < 4 || data[1] != 3)
                    {
                        Log("TFTP: no file " + fileName);
                        return;
                    }

                    bool next = data[2] * 256 + data[3] == (expected & 0xFFFF);
                    if (next)
                    {
                        image.Write(data, 4, data.Length - 4);
                        expected++;
                    }

                    byte[] ack = { 0, 4, data[2], data[3] };
                    udp.Send(ack, ack.Length, from);
                    if (next && data.Length < 4 + 512)
                    {
                        break;
                    }
                }

                Directory.CreateDirectory(outDir);
                File.WriteAllBytes(Path.Combine(outDir, fileName), image.ToArray());
                Log("received " + fileName + ", " + image.Length + " bytes");
            }
        }

        private static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
