using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRrcswBD;
using KNmRrcswServer;
using Xunit;

public class KNmRrcswTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    readonly KNmRrcsw proxy = new KNmRrcsw();

    public KNmRrcswTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KNmRrcswService.Open(port, "ana", "secret");
        proxy.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        host.Abort();
    }

    int Login(string password, out object output, out string error)
    {
        return proxy.ProgramLogin(new object[] { "ana", password }, out output, out error);
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        object output;
        string error;
        Assert.Equal(1, Login("wrong", out output, out error));
        Assert.NotEqual("", error);
        Assert.Equal(0, Login("secret", out output, out error));
        Assert.Equal(new object[] { "ana" }, output);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        proxy.Dispose();
        var error = Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        Assert.Contains("ObjectDisposedException", error.Message);
    }
}
