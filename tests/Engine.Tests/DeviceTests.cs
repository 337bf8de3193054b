using System.Net;
using System.Net.Sockets;
using ConnectOBJ;
using Xunit;

namespace Engine.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void SilentDeviceIsDroppedAfterMaxErrorsAndGoodReplyConnects()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            RJ45 Link = new RJ45("127.0.0.1", ((IPEndPoint)Listener.LocalEndpoint).Port);
            int Connected = 0, Dropped = 0;
            Link.ConnectEventHappen += () => Connected++;
            Link.DisConnectEventHappen += () => Dropped++;
            Assert.True(Link.ReadError);
            Assert.True(Link.TestConnect());
            Socket Device = Listener.AcceptSocket();
            Assert.False(Link.ReadError);

            Device.Send(JBusTests.Reply(1, 9));
            Assert.NotNull(Link.GetReceive());
            Assert.Equal(1, Connected);

            Device.Send(new byte[] { 1, 3, 2, 0, 9, 0, 0 });
            Assert.Null(Link.GetReceive());
            Assert.Equal(0, Dropped);
            Assert.False(Link.ReadError);

            Device.Close();
            for (int i = 1; i < DeviceClass.MaxError; i++)
                Assert.Null(Link.GetReceive());
            Assert.Equal(1, Dropped);
            Assert.True(Link.ReadError);
            Listener.Stop();
        }
    }
}
