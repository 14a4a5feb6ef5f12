using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MelneDex;
using Xunit;

namespace MelraLor.Tests
{
    public class IxdezoTests
    {
        [Theory]
        [InlineData("OK\r\n", true)]
        [InlineData("ERROR\r\n", false)]
        public void ACommandIsTrueOnlyForOk(string reply, bool expected)
        {
            // The task completes with the first command the listener receives. The listener
            // replies with the given text.
            Task<string> device = TestSupport.AnswerOneCommand(reply, out int port);

            IXDEZO ixdezo = new IXDEZO();
            Assert.True(ixdezo.Connect("127.0.0.1", port));
            // Only an "OK" reply counts as success.
            Assert.Equal(expected, ixdezo.SendAtCommand("AT*AMRFWU=2\r"));
            Assert.Equal("AT*AMRFWU=2\r", device.Result);
        }

        [Fact]
        public void ConnectIsFalseWhenNothingListens()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 takes a free port, and stopping the listener leaves nothing on it. Connect
            // must then return false rather than throw.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(new IXDEZO().Connect("127.0.0.1", port));
        }
    }
}
