/*
 * Runs each KSoCovac job against AppServer.exe, which is started under mono on port 8741 with user
 * ana and password secreto. The constructor starts the server and points ks at it, and Dispose
 * kills it. Because xUnit builds a new instance for every test, each test gets its own process and
 * a fresh in-memory database. Most tests log in, create tables through EjecutarSQL, then compare
 * results in the server's text form: fields joined by a tab, rows by a newline. Server faults,
 * timeouts and lost channels all reach the test as COMException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSoCovacBD.Tests
{
    /// <summary>
    /// Each job of KSoCovac against the stand-in server, run as its own process on one port;
    /// the tests of this class run one at a time.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Every instance starts its server on this same port, so a second server could not listen
        /// while another test's server still runs.
        /// </summary>
        const string Port = "8741";
        /// <summary>
        /// The mono process of the current test; Start replaces it and Stop ends it.
        /// </summary>
        Process server;
        /// <summary>
        /// One client serves the whole test, including the restart test, where it must reconnect to
        /// a new process on its own.
        /// </summary>
        KSoCovac ks = new KSoCovac();
        /// <summary>
        /// These are shared out and ref targets that every call reuses; owner starts as null.
        /// </summary>
        object dataOut, owner, rows;
        string error;

        public JobTests()
        {
            // The server must be listening before the client is pointed at it.
            Start();
            ks.Set_Appserver("localhost", Port);
        }

        void Start()
        {
            // AppServer.exe is expected next to the test assembly.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            // The arguments match the server's Main: args[0] is the port, args[1] the user and
            // args[2] the password, the same pair the Login helper sends by default.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " ana secreto")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The server prints its listening line only after host.Open, so this read blocks until
            // the endpoint accepts calls; that is why standard output is redirected.
            server.StandardOutput.ReadLine();
        }

        void Stop()
        {
            if (!server.HasExited)
            {
                server.Kill();
            }
            // Waiting for the exit keeps the next Start from racing a process that is still dying
            // and holding the port.
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }

        int Login(string password = "secreto")
        {
            // The server answers 0 when both strings match its start arguments and 1 otherwise.
            return ks.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        /// <summary>
        /// Makes each insert into table lenta slow and the channel's timeout short, so that the
        /// server runs the insert after the client has stopped waiting for it.
        /// </summary>
        void SlowInsertsAndShortTimeout()
        {
            // The trigger runs a cross join of big with itself after every insert into lenta.
            ks.EjecutarSQL(new object[] { "create table big(x); create table lenta(a, b); create trigger lenta_big after insert on lenta begin select count(*) from big a, big b; end" }, out rows, out error);
            // The recursive query fills big with 1 through 10000, so each lenta insert pairs 10000
            // × 10000 = 100,000,000 rows, far longer than 100 ms.
            ks.EjecutarSQL(new object[] { "insert into big with recursive c(x) as (select 1 union all select x + 1 from c where x < 10000) select x from c" }, out rows, out error);
            // This reads KSoCovac's private field com and treats it as the channel, so the helper
            // depends on that field name.
            var channel = (IContextChannel)typeof(KSoCovac).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ks);
            // The short timeout affects only later calls; the setup statements above ran with the
            // normal timeout.
            channel.OperationTimeout = TimeSpan.FromMilliseconds(100);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheRightPasswordOnly()
        {
            Assert.Equal(0, Login());
            Assert.Equal(new object[] { "ana" }, dataOut);
            // The server recomputes loggedIn on every ProgramLogin, so this failed attempt also
            // leaves the session logged out.
            Assert.Equal(1, Login("otra"));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsWithParameterValues()
        {
            Login();
            // A statement with no result columns returns its affected-row count: 0 for create and
            // 1 for each insert below.
            Assert.Equal(0, ks.EjecutarSQL(new object[] { "create table t(a, b)" }, out rows, out error));
            // Values after the SQL text bind in order to the ? marks.
            Assert.Equal(1, ks.EjecutarSQL(new object[] { "insert into t values (?, ?)", 1, "uno" }, out rows, out error));
            Assert.Equal(1, ks.EjecutarSQL(new object[] { "insert into t values (?, ?)", 2, "dos" }, out rows, out error));
            Assert.Equal(2, ks.EjecutarSQL(new object[] { "select * from t" }, out rows, out error));
            Assert.Equal(new object[] { "1\tuno", "2\tdos" }, rows);
            // The server catches the SQLite error and returns -1, with the engine's message in
            // error.
            Assert.Equal(-1, ks.EjecutarSQL(new object[] { "select * from nada" }, out rows, out error));
            Assert.Contains("no such table: nada", error);
            SlowInsertsAndShortTimeout();
            // The insert outlasts the 100 ms timeout on the client. Finding exactly one row
            // afterwards shows that the server still ran it once and that it was not sent again.
            Assert.Throws<COMException>(() => ks.EjecutarSQL(new object[] { "insert into lenta values (1, 'uno')" }, out rows, out error));
            ks.EjecutarSQL(new object[] { "select * from lenta" }, out rows, out error);
            Assert.Equal(new object[] { "1\tuno" }, rows);
        }

        [Fact]
        public void AS_GetRecords_ReadsTheProviderOrTheCommandWithASingleParam()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table p(a, b)" }, out rows, out error);
            ks.EjecutarSQL(new object[] { "insert into p values (1, 'uno'), (2, 'dos')" }, out rows, out error);
            int recs;
            object prms = DBNull.Value;
            // The server reads the whole table only when CommandText is empty, so this passes only
            // if the null CommandText arrives as an empty string; the result is two rows and recs
            // = 2.
            Assert.Equal("1\tuno\n2\tdos", ks.AS_GetRecords("p", -1, out recs, 0, null, ref prms, ref owner));
            Assert.Equal(2, recs);
            prms = 2;
            // The single value 2 binds to the one ? mark, giving "dos" and one record.
            Assert.Equal("dos", ks.AS_GetRecords("p", -1, out recs, 0, "select b from p where a = ?", ref prms, ref owner));
            Assert.Equal(1, recs);
            // After the call the test expects prms to come back as an empty string.
            Assert.Equal("", prms);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsRowsAndReportsRefusedOnes()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table u(a primary key, b)" }, out rows, out error);
            int errors;
            // The server returns null when no insert failed, and the client is expected to hand
            // that back as DBNull.Value.
            Assert.Equal(DBNull.Value, ks.AS_ApplyUpdates("u", "1\tuno\n2\tdos", 0, out errors, ref owner));
            Assert.Equal(0, errors);
            ks.EjecutarSQL(new object[] { "select * from u" }, out rows, out error);
            Assert.Equal(new object[] { "1\tuno", "2\tdos" }, rows);
            // Key 1 already exists, so the insert breaks the primary key: one error, and the
            // engine's message is the result.
            object result = ks.AS_ApplyUpdates("u", "1\totro", 0, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Contains("UNIQUE constraint failed", (string)result);
            SlowInsertsAndShortTimeout();
            // This is the same timeout pattern as in the EjecutarSQL test: the client throws, but
            // the single row shows the insert ran once.
            Assert.Throws<COMException>(() => ks.AS_ApplyUpdates("lenta", "1\tuno", 0, out errors, ref owner));
            ks.EjecutarSQL(new object[] { "select * from lenta" }, out rows, out error);
            Assert.Equal(new object[] { "1\tuno" }, rows);
        }

        [Fact]
        public void AS_GetProviderNamesAndParams_NameTablesAndColumns()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table n(x, y)" }, out rows, out error);
            // Names come comma-joined and also include the server's own tables salidas, rmt and
            // programas.
            Assert.Contains("n", ((string)ks.AS_GetProviderNames()).Split(','));
            Assert.Equal("x\ty", ks.AS_GetParams("n", ref owner));
        }

        [Fact]
        public void AS_RowRequest_FindsTheRowByItsFirstField()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table r(a, b)" }, out rows, out error);
            ks.EjecutarSQL(new object[] { "insert into r values (1, 'uno'), (2, 'dos')" }, out rows, out error);
            // The first field is compared as text, so "2" matches the stored integer 2.
            Assert.Equal("2\tdos", ks.AS_RowRequest("r", "2", 0, ref owner));
            Assert.Null(ks.AS_RowRequest("r", "9", 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_ReturnsTheQueryValue()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table d(a)" }, out rows, out error);
            ks.EjecutarSQL(new object[] { "insert into d values (1), (2)" }, out rows, out error);
            // SQLite returns count(*) as a 64-bit integer, hence 2L.
            Assert.Equal(2L, ks.AS_DataRequest("d", new object[] { "select count(*) from d" }));
            // The server returns null only for an empty SQL string, so DBNull must arrive as a
            // one-item array holding "", as in the Generic test.
            Assert.Null(ks.AS_DataRequest("d", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandOrFailsWithTheEngineMessage()
        {
            Login();
            ks.EjecutarSQL(new object[] { "create table e(a)" }, out rows, out error);
            object prms = "hola";
            ks.AS_Execute("e", "insert into e values (?)", ref prms, ref owner);
            ks.EjecutarSQL(new object[] { "select * from e" }, out rows, out error);
            Assert.Equal(new object[] { "hola" }, rows);
            var e = Assert.Throws<COMException>(() => ks.AS_Execute("e", "insert into nada values (1)", ref prms, ref owner));
            // The server rethrows the SQLite error as a FaultException, whose text is expected to
            // survive into the COMException message.
            Assert.Contains("no such table: nada", e.Message);
        }

        [Fact]
        public void Generic_EchoesTheDataWithItsLength()
        {
            Login();
            object data;
            Assert.Equal(2, ks.Generic(new object[] { "a", "b" }, out data));
            Assert.Equal(new object[] { "a", "b" }, data);
            // DBNull is expected to reach the server as a one-item array holding an empty string.
            Assert.Equal(1, ks.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServerTime()
        {
            Login();
            // Client and server share the machine, so a one-minute window absorbs call latency.
            Assert.InRange(ks.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaAndActualizarSalidas_RecordTheExit()
        {
            Login();
            ks.AsignaEmpresa(new object[] { "ACME" });
            ks.ActualizarSalidas("PRG01");
            ks.EjecutarSQL(new object[] { "select * from salidas" }, out rows, out error);
            // The row holds the program code, the user from the server's start arguments and the
            // company set earlier in this session.
            Assert.Equal(new object[] { "PRG01\tana\tACME" }, rows);
        }

        [Fact]
        public void GenerarRMT_StoresEachReportWithANewId()
        {
            Login();
            // A fresh database numbers rmt rows from 1, and each call's values are stored
            // tab-joined.
            Assert.Equal(1, ks.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(2, ks.GenerarRMT(new object[] { "c" }));
            ks.EjecutarSQL(new object[] { "select * from rmt" }, out rows, out error);
            Assert.Equal(new object[] { "1\ta\tb", "2\tc" }, rows);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramPathInOrder()
        {
            Login();
            ks.EjecutarSQL(new object[] { "insert into programas values (?, ?)", "PRG01", "/opt/prg01" }, out rows, out error);
            object paths;
            ks.BuscarPathProgramaArreglo(new object[] { "NADA", "PRG01" }, "", "", "", out paths);
            // An unknown code gives an empty string, because a missing scalar converts to "", and
            // the order of the codes is kept.
            Assert.Equal(new object[] { "", "/opt/prg01" }, paths);
        }

        [Fact]
        public void LostChannel_IsRebuiltWithTheLoginAndTheCallRepeated_ButNotByAS_Execute()
        {
            Login();
            Stop();
            // The restart drops the session and the database, so the next call needs a new channel
            // and a new login.
            Start();
            // Mono reports the dead socket as a timeout: EjecutarSQL rebuilds the channel but does
            // not repeat the statement.
            Assert.Throws<COMException>(() => ks.EjecutarSQL(new object[] { "select 1" }, out rows, out error));
            // This call returns one row from a server that never saw a ProgramLogin on this
            // channel, so the client must have logged in again.
            Assert.Equal(1, ks.EjecutarSQL(new object[] { "select 1" }, out rows, out error));
            Stop();
            Start();
            int recs;
            object prms = new object[0];
            // Unlike EjecutarSQL, this call is expected to succeed on its first try after a
            // restart.
            Assert.Equal("2", ks.AS_GetRecords("", -1, out recs, 0, "select 2", ref prms, ref owner));
            Stop();
            Start();
            // AS_Execute is expected to fail rather than be repeated.
            Assert.Throws<COMException>(() => ks.AS_Execute("", "select 3", ref prms, ref owner));
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroWithTheMessageWhenTheServerIsGone()
        {
            Stop();
            // With no server running, the test expects 0 together with a non-empty error text.
            Assert.Equal(0, Login());
            Assert.NotEmpty(error);
        }

        [Fact]
        public void CallBeforeLogin_FailsWithTheServerFault()
        {
            var e = Assert.Throws<COMException>(() => ks.AS_GetProviderNames());
            // The server's CheckLogin fault text names ProgramLogin, and it is expected inside the
            // COMException message.
            Assert.Contains("ProgramLogin", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            ks.Dispose();
            object data;
            // Once Dispose has run, any further call is expected to fail.
            Assert.Throws<COMException>(() => ks.Generic(new object[] { "a" }, out data));
        }
    }
}
