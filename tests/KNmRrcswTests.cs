/*
 * Tests the KNmRrcsw proxy end to end against the stub server, hosted in the same process. Each
 * test gets a fresh host on a free loopback port and an unlogged proxy. Most tests log in, call
 * one member, and check the results, the out and ref values and how server faults surface as
 * COMException. The stub's provider rows are static and outlive each host, so each test uses its
 * own provider name.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRrcswBD;
using KNmRrcswServer;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose wrap every test.
/// </summary>
public class KNmRrcswTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    readonly KNmRrcsw proxy;
    /// <summary>
    /// Shared targets for the out and ref arguments. Helpers such as LoggedIn overwrite output as a
    /// side effect.
    /// </summary>
    object output, owner, parameters;
    string error;
    int count;

    public KNmRrcswTests()
    {
        // Binding to port 0 lets the system pick a free port. It is read and released so the host
        // can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = KNmRrcswService.Open(port, "ana", "secret");
        // This proxy is connected but not logged in. Tests that need a session log in through
        // LoggedIn or Apply.
        proxy = Connect();
    }

    public void Dispose()
    {
        // Abort tears the host down without waiting for open sessions to close.
        host.Abort();
    }

    KNmRrcsw Connect()
    {
        var connected = new KNmRrcsw();
        connected.Set_Appserver("localhost", port.ToString());
        return connected;
    }

    KNmRrcsw LoggedIn(KNmRrcsw connected)
    {
        Assert.Equal(0, connected.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        return connected;
    }

    /// <summary>
    /// Logs the proxy in again on every call, then stores the row under the provider. The provider
    /// is created on first use.
    /// </summary>
    object Apply(string provider, string row)
    {
        return LoggedIn(proxy).AS_ApplyUpdates(provider, row, 0, out count, ref owner);
    }

    /// <summary>
    /// Server console writes land in the redirected writer because the server runs in this process.
    /// The finally block restores the console even if the action throws.
    /// </summary>
    string ConsoleOf(Action action)
    {
        var written = new StringWriter();
        var console = Console.Out;
        Console.SetOut(written);
        try { action(); } finally { Console.SetOut(console); }
        return written.ToString();
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "wrong" }, out output, out error));
        Assert.NotEqual("", error);
        LoggedIn(proxy);
        Assert.Equal(new object[] { "ana" }, output);
    }

    [Fact]
    public void ListsProviderNames()
    {
        Apply("names", "1");
        Assert.Contains("names", ((string)proxy.AS_GetProviderNames()).Split('\n'));
    }

    [Fact]
    public void FetchesRecordsAndNormalisesTheirInput()
    {
        Apply("records", "a");
        Apply("records", "b");
        Apply("records", "c");
        foreach (object sent in new object[] { 5, DBNull.Value, new object[] { "x", 1 } })
        {
            parameters = sent;
            // From rows a, b and c, a count of 2 returns the first two joined by newlines.
            // Whatever was sent in parameters, an int, DBNull or an array, comes back as an empty
            // string.
            Assert.Equal("a\nb", proxy.AS_GetRecords("records", 2, out count, 0, null, ref parameters, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }
    }

    [Fact]
    public void AppliesUpdatesAndAnswersDBNull()
    {
        // The stub returns null here, but the proxy hands DBNull.Value to its caller.
        Assert.Same(DBNull.Value, Apply("updates", "row"));
        Assert.Equal(0, count);
        Assert.Equal("row", proxy.AS_GetRecords("updates", -1, out count, 0, "", ref parameters, ref owner));
        // The server holds the update past the client's timeout, then applies it once: it is not sent again.
        ((IContextChannel)typeof(KNmRrcsw).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy)).OperationTimeout = TimeSpan.FromSeconds(1);
        // Holding the lock on the static rows dictionary blocks the server inside AS_ApplyUpdates
        // until the client times out. The update is applied only after this lock is released.
        lock (typeof(KNmRrcswService).GetField("rows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("updates", "late", 0, out count, ref owner)).Message);
        // Reading through a new connection shows "late" exactly once, so the proxy did not resend
        // the update after the timeout.
        Assert.Equal("row\nlate", LoggedIn(Connect()).AS_GetRecords("updates", -1, out count, 0, "", ref parameters, ref owner));
    }

    [Fact]
    public void ExecutesACommandAndReadsItsParams()
    {
        Apply("execute", "1");
        parameters = "id=7";
        // The stub keeps the command and its params per provider. AS_GetParams then returns the
        // stored params.
        proxy.AS_Execute("execute", "DELETE", ref parameters, ref owner);
        Assert.Equal("id=7", proxy.AS_GetParams("execute", ref owner));
    }

    [Fact]
    public void RequestsARow()
    {
        Apply("rows", "1");
        Assert.Equal("row 1", proxy.AS_RowRequest("rows", "row 1", 0, ref owner));
    }

    [Fact]
    public void RequestsDataAndSendsDBNullAsEmpty()
    {
        Apply("data", "1");
        Assert.Equal("a\nb", proxy.AS_DataRequest("data", new object[] { "a", "b" }));
        // An empty reply shows that DBNull was sent as a single empty string.
        Assert.Equal("", proxy.AS_DataRequest("data", DBNull.Value));
    }

    [Fact]
    public void CallsGenericAndSendsDBNullAsEmpty()
    {
        LoggedIn(proxy);
        Assert.Equal(0, proxy.Generic(new object[] { "a", 2 }, out output));
        Assert.Equal(new object[] { "a", 2 }, output);
        proxy.Generic(DBNull.Value, out output);
        // The stub echoes its input, so DBNull arrived as a one-element array holding an empty
        // string.
        Assert.Equal(new object[] { "" }, output);
    }

    [Fact]
    public void ReadsTheServerDate()
    {
        Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void RecordsAProgramsExitAndAssignsTheCompany()
    {
        LoggedIn(proxy);
        Assert.Contains("ActualizarSalidas NOM01", ConsoleOf(() => proxy.ActualizarSalidas("NOM01")));
        Assert.Contains("AsignaEmpresa 01", ConsoleOf(() => proxy.AsignaEmpresa(new object[] { "01" })));
    }

    [Fact]
    public void FindsProgramPaths()
    {
        LoggedIn(proxy).BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "A", "ana", out output);
        // Path.Combine keeps the expected separator the same as the one the server uses on this
        // platform.
        Assert.Equal(new object[] { Path.Combine("programs", "nomina.exe") }, output);
    }

    [Fact]
    public void GeneratesRMT()
    {
        // The stub answers with the number of elements it was sent.
        Assert.Equal(3, LoggedIn(proxy).GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void ExecutesSQL()
    {
        Assert.Equal(0, LoggedIn(proxy).EjecutarSQL(new object[] { "UPDATE t SET a = ?", 7 }, out output, out error));
        Assert.Equal(new object[] { 7 }, output);
        // An empty statement gives 1 and a non-empty error.
        Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out output, out error));
        Assert.NotEqual("", error);
    }

    [Fact]
    public void ReconnectsOnlyWhereTheMemberRetries()
    {
        Apply("reconnect", "r");
        KNmRrcsw executing = LoggedIn(Connect()), loggingIn = LoggedIn(Connect()), runningSQL = LoggedIn(Connect());
        // Restarting the host on the same port drops every existing session, but the row "r"
        // survives because it is stored statically.
        host.Close();
        host = KNmRrcswService.Open(port, "ana", "secret");
        // AS_GetRecords still succeeds after the restart.
        Assert.Equal("r", proxy.AS_GetRecords("reconnect", -1, out count, 0, "", ref parameters, ref owner));
        // AS_Execute instead fails with a COMException.
        Assert.Throws<COMException>(() => executing.AS_Execute("reconnect", "", ref parameters, ref owner));
        // EjecutarSQL fails with a message naming TimeoutException.
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => runningSQL.EjecutarSQL(new object[] { "UPDATE t SET a = 1" }, out output, out error)).Message);
        // Login succeeds after the restart yet still reports a non-empty error.
        Assert.Equal(0, loggingIn.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        Assert.NotEqual("", error);
    }

    [Fact]
    public void FailuresReachTheCallerAsCOMException()
    {
        // The server's fault text becomes the exception message unchanged.
        Assert.Equal("Not logged in", Assert.Throws<COMException>(() => proxy.AS_GetProviderNames()).Message);
        LoggedIn(proxy);
        Assert.Equal("Unknown provider none", Assert.Throws<COMException>(() => proxy.AS_GetParams("none", ref owner)).Message);
        // A value that is not an array, where the contract takes one, fails before any result is
        // returned.
        Assert.Throws<COMException>(() => proxy.ProgramLogin("ana", out output, out error));
        Assert.Throws<COMException>(() => proxy.AS_DataRequest("none", "a"));
        Assert.Throws<COMException>(() => proxy.Generic("a", out output));
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        proxy.Dispose();
        // After Dispose, the failure message names ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
    }
}
