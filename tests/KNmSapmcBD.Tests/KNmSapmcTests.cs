/*
 * Runs KNmSapmc through its IAppServerProxy and Midas.IAppServer views against a KNmSapmcService
 * host that each test instance starts on its own loopback port. The constructor picks a free port,
 * starts the host and points the client at it. Dispose releases the client before closing the
 * host. Most tests log in and build a table through LoginWithTable, then check answers, faults
 * surfacing as COMException, timeouts and dropped sessions. RestartServer drops the session but
 * keeps the data, because the service's database is static and shared by every host in the
 * process.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmSapmcBD;
using KNmSapmcServer;
using Xunit;

/// <summary>
/// Calls KNmSapmc as the Midas host does, through IAppServerProxy and Midas.IAppServer, against
/// the stand-in application server on a free loopback port.
/// </summary>
public class KNmSapmcTests : IDisposable
{
    private readonly string port;
    private ServiceHost host;
    private readonly KNmSapmc server = new KNmSapmc();
    /// <summary>
    /// The name is unique per instance because every test shares the one static in-memory database.
    /// The "t" prefix makes it start with a letter, so the tests can use it unquoted in SQL.
    /// </summary>
    private readonly string table = "t" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Starts null and is passed by ref to every App call.
    /// </summary>
    private object ownerData;

    private IAppServerProxy Proxy { get { return server; } }
    private Midas.IAppServer App { get { return server; } }

    public KNmSapmcTests()
    {
        // Port 0 lets the system choose a free port. The listener is stopped so that the service
        // host can bind that same port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        host = KNmSapmcService.Start(int.Parse(port));
        Proxy.Set_Appserver("localhost", port);
    }

    public void Dispose()
    {
        // The client goes first, while the host can still answer it.
        server.Dispose();
        host.Close();
    }

    /// <summary>
    /// KNmSapmcService.ProgramLogin reads only the first element, so the password has no effect. An
    /// empty user gets code 1.
    /// </summary>
    private int Login(string user, out object data, out string error)
    {
        return Proxy.ProgramLogin(new object[] { user, "secret" }, out data, out error);
    }

    /// <summary>
    /// The first element is the statement and the rest fill its ? marks in order. A nonzero code
    /// fails the test at this call.
    /// </summary>
    private object[] Sql(params object[] input)
    {
        object output;
        string error;
        Assert.Equal(0, Proxy.EjecutarSQL(input, out output, out error));
        return (object[])output;
    }

    /// <summary>
    /// Leaves the rows (1, Ana) and (2, Luis), which the read tests count on.
    /// </summary>
    private void LoginWithTable()
    {
        object data;
        string error;
        Assert.Equal(0, Login("ana", out data, out error));
        Sql("create table " + table + " (id integer, name text)");
        Sql("insert into " + table + " values (?, ?), (?, ?)", 1, "Ana", 2, "Luis");
    }

    /// <summary>
    /// Reopens on the same port. The new host starts with no logged-in session, but the table
    /// survives in the static Db.
    /// </summary>
    private void RestartServer()
    {
        host.Close();
        host = KNmSapmcService.Start(int.Parse(port));
    }

    /// <summary>
    /// Runs the call with a one-second timeout while the server's database is held for two, so the
    /// server carries the call out after the caller has timed out; the caller must get the timeout,
    /// and then logs in again as the message asks.
    /// </summary>
    private void TimeOutWhileTheServerIsBusy(Action call)
    {
        ((IContextChannel)typeof(KNmSapmc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
        // Serve enters the monitor of this same object, so holding it here blocks every server
        // call.
        object db = typeof(KNmSapmcService).GetField("Db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        ManualResetEvent held = new ManualResetEvent(false);
        // held is set only once the lock is taken, so the call below cannot finish before the
        // database is busy.
        Task busy = Task.Run(() => { lock (db) { held.Set(); Thread.Sleep(2000); } });
        held.WaitOne();
        Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => call()).Message);
        // Waiting lets the lock go and the server finish the timed-out call, so the caller's next
        // check sees its effect.
        busy.Wait();
        // A new per-session instance has no user until Login runs.
        Proxy.Set_Appserver("localhost", port);
        object data;
        string error;
        Assert.Equal(0, Login("ana", out data, out error));
    }

    [Fact]
    public void ProgramLogin_answers_the_user_or_the_servers_refusal()
    {
        object data;
        string error;
        Assert.Equal(0, Login("ana", out data, out error));
        Assert.Equal(new object[] { "ana" }, data);
        // The empty user is refused with the service's own text.
        Assert.Equal(1, Login("", out data, out error));
        Assert.Contains("refused", error);
    }

    [Fact]
    public void Provider_reads_answer_from_the_data_written()
    {
        LoginWithTable();
        int recsOut;
        object parameters = new object[0];
        // Count 1 with no CommandText yields only the first row of the table.
        Assert.Equal("1\tAna", App.AS_GetRecords(table, 1, out recsOut, 0, "", ref parameters, ref ownerData));
        Assert.Equal(1, recsOut);
        parameters = new object[] { 1 };
        // With id > 1, only Luis matches.
        Assert.Equal("2\tLuis", App.AS_GetRecords(table, -1, out recsOut, 0, "select * from " + table + " where id > ?", ref parameters, ref ownerData));
        // Matches on the first column, id, so row 2 is found.
        Assert.Equal("2\tLuis", App.AS_RowRequest(table, 2, 0, ref ownerData));
        Assert.Equal("id\tname", App.AS_GetParams(table, ref ownerData));
        Assert.Contains(table, ((string)App.AS_GetProviderNames()).Split(','));
        Assert.Equal("a\tb", App.AS_DataRequest(table, new object[] { "a", "b" }));
    }

    [Fact]
    public void Provider_writes_reach_the_table()
    {
        LoginWithTable();
        int errorCount;
        // The service answers null when every line was inserted; the test expects the caller to
        // see DBNull.Value.
        Assert.Equal(DBNull.Value, App.AS_ApplyUpdates(table, "3\tEva\n4\tIvan", -1, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        // A single value, which the service wraps in a one-element array, so rows 1 and 2 are
        // deleted.
        object parameters = 2;
        App.AS_Execute(table, "delete from " + table + " where id <= ?", ref parameters, ref ownerData);
        Assert.Equal(new object[] { "3\tEva", "4\tIvan" }, Sql("select * from " + table));

        TimeOutWhileTheServerIsBusy(() => App.AS_ApplyUpdates(table, "5\tAna", -1, out errorCount, ref ownerData));
        // The count comes back as the string "1", since Rows converts every field. This shows the
        // timed-out insert still ran once.
        Assert.Equal(new object[] { "1" }, Sql("select count(*) from " + table + " where id = 5"));
    }

    [Fact]
    public void EjecutarSQL_answers_rows_changed_rows_read_or_the_error()
    {
        LoginWithTable();
        // A statement without result columns answers RecordsAffected: 2 rows, returned as an int
        // rather than a string.
        Assert.Equal(new object[] { 2 }, Sql("update " + table + " set name = ?", "X"));
        Assert.Equal(new object[] { "1\tX" }, Sql("select * from " + table + " where id = ?", 1));
        object output;
        string error;
        // The SqliteException text is expected to name the missing table.
        Assert.Equal(1, Proxy.EjecutarSQL(new object[] { "select * from nosuch" }, out output, out error));
        Assert.Contains("nosuch", error);

        TimeOutWhileTheServerIsBusy(() => Sql("insert into " + table + " values (?, ?)", 3, "Eva"));
        Assert.Equal(new object[] { "1" }, Sql("select count(*) from " + table + " where id = 3"));
    }

    [Fact]
    public void BuscarFechaServidor_answers_the_servers_clock()
    {
        LoginWithTable();
        Assert.InRange(Proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void Company_and_program_calls_reach_the_server()
    {
        LoginWithTable();
        Proxy.AsignaEmpresa(new object[] { "01" });
        Proxy.ActualizarSalidas("NOMINA");
        object data;
        Proxy.BuscarPathProgramaArreglo(new object[] { "nomina" }, "p=1", "A", "ana", out data);
        // The service joins type, user, program and parameters: "A" + "/" + "ana" + "/" + "nomina"
        // + "?" + "p=1".
        Assert.Equal(new object[] { "A/ana/nomina?p=1" }, data);
        // GenerarRMT and Generic both answer the argument count, here 2.
        Assert.Equal(2, Proxy.GenerarRMT(new object[] { "a", "b" }));
        Assert.Equal(2, Proxy.Generic(new object[] { "a", "b" }, out data));
        Assert.Equal(new object[] { "a", "b" }, data);
    }

    [Fact]
    public void DBNull_arguments_are_sent_as_one_empty_string()
    {
        LoginWithTable();
        int recsOut;
        object parameters = DBNull.Value;
        // The test expects DBNull to be sent as "", so "" || 'x' gives "x" and the ref argument
        // comes back as "".
        Assert.Equal("x", App.AS_GetRecords(table, -1, out recsOut, 0, "select ? || 'x'", ref parameters, ref ownerData));
        Assert.Equal("", parameters);
        Assert.Equal("", App.AS_DataRequest(table, DBNull.Value));
        object data;
        // One empty string means a one-element array, so the count is 1.
        Assert.Equal(1, Proxy.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "" }, data);
    }

    [Fact]
    public void A_server_fault_reaches_the_caller_with_its_text()
    {
        LoginWithTable();
        // Columns raises a FaultException "Provider nosuch is no table"; its text is expected
        // inside the COMException.
        COMException e = Assert.Throws<COMException>(() => App.AS_GetParams("nosuch", ref ownerData));
        Assert.Contains("nosuch is no table", e.Message);
    }

    [Fact]
    public void A_dropped_session_is_rebuilt_by_the_calls_that_retry()
    {
        LoginWithTable();
        RestartServer();
        object parameters = "";
        int recsOut;
        // The test expects this call to succeed over a fresh session after the restart, returning
        // both rows from the surviving table.
        Assert.Equal("1\tAna\n2\tLuis", App.AS_GetRecords(table, -1, out recsOut, 0, "", ref parameters, ref ownerData));

        RestartServer();
        object data;
        string error;
        Assert.Equal(0, Login("ana", out data, out error));
        // After the second restart, the login is expected to succeed and yet carry a non-empty
        // error text. AS_Execute is then expected to throw.
        Assert.NotEmpty(error);
        Assert.Throws<COMException>(() => App.AS_Execute(table, "delete from " + table, ref parameters, ref ownerData));
    }

    [Fact]
    public void A_refused_login_on_reconnect_ends_in_the_servers_text()
    {
        object data;
        string error;
        Assert.Equal(1, Login("", out data, out error));
        RestartServer();
        object parameters = "";
        int recsOut;
        // The first login was refused, so after the restart the call is expected to end in the
        // server's refusal text.
        COMException e = Assert.Throws<COMException>(() => App.AS_GetRecords(table, -1, out recsOut, 0, "", ref parameters, ref ownerData));
        Assert.Contains("refused", e.Message);
    }

    [Fact]
    public void Dispose_ends_without_an_exception_on_an_open_or_a_dropped_channel()
    {
        LoginWithTable();
        // The first Dispose runs on a live channel. The one at the end runs after the restart has
        // dropped the channel, and the class's Dispose then runs a third time.
        server.Dispose();
        Proxy.Set_Appserver("localhost", port);
        object data;
        string error;
        Assert.Equal(0, Login("ana", out data, out error));
        RestartServer();
        Assert.Throws<COMException>(() => Proxy.BuscarFechaServidor());
        server.Dispose();
    }
}
