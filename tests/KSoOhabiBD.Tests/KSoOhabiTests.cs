/*
 * Tests KSoOhabi against one StandIn server process that all tests share through StandInFixture.
 * They check how each call converts its arguments and replies, and how faults, timeouts, dropped
 * sessions and disposal reach the caller as COMException. Each test opens its own KSoOhabi on the
 * fixture's port, and most log in as ana with password secret, which are the credentials the
 * fixture starts the server with. StandIn echoes its inputs back, so the assertions read from each
 * reply what the server received. Every restart ends with the password secret again, because the
 * next test needs a live server that accepts it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

// Some tests stop the stand-in that all of them share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSoOhabiBD.Tests {
    public class KSoOhabiTests : IClassFixture<StandInFixture> {
        /// <summary>
        /// Calls that time out or hit a dropped session are expected to fail with a message ending
        /// in this text.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly StandInFixture standIn;

        public KSoOhabiTests(StandInFixture standIn) {
            this.standIn = standIn;
        }

        /// <summary>
        /// Leaving port null targets the shared StandIn process;
        /// ProgramLoginReportsAnUnreachableServer passes a free port where nothing listens.
        /// </summary>
        KSoOhabi Open(string port = null) {
            // Mono's listener can lose a connection that arrives while the last session still closes.
            Thread.Sleep(100);
            KSoOhabi server = new KSoOhabi();
            server.Set_Appserver("localhost", port ?? standIn.Port);
            return server;
        }

        KSoOhabi LoggedIn() {
            KSoOhabi server = Open();
            // Return value 0 means the login was accepted, so every later call in the test runs
            // inside a logged-in session.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out _, out _));
            return server;
        }

        /// <summary>
        /// Count -1 and Options 0 are fixed here. StandIn replies with {ProviderName, CommandText,
        /// Params}, so index 0 of the result is the provider and index 2 is the params the server
        /// actually got.
        /// </summary>
        static object[] GetRecords(KSoOhabi server, string provider, ref object parameters, out int recsOut) {
            object owner = null;
            return (object[])server.AS_GetRecords(provider, -1, out recsOut, 0, "select", ref parameters, ref owner);
        }

        /// <summary>
        /// The stand-in is paused so the call times out, and the call must not be sent again.
        /// </summary>
        void AssertNotResentAfterATimeout(KSoOhabi server, Action call) {
            // A second instead of the channel's one-minute default.
            IContextChannel channel = (IContextChannel)typeof(KSoOhabi).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            // SIGSTOP freezes the process, so the request is accepted at the socket but never
            // answered and the one-second timeout fires.
            standIn.Signal("STOP");
            try {
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(call).Message);
            } finally {
                // Restart kills the frozen process and starts a fresh one. This runs in finally,
                // so later tests get a live server even if the assertion fails.
                standIn.Restart("secret");
            }
        }

        #region jobs

        [Fact]
        public void ProgramLoginAcceptsTheUserAndRefusesAWrongPassword() {
            using KSoOhabi server = Open();
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out _));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "wrong" }, out _, out string error));
            Assert.Equal("login refused", error);
        }

        [Fact]
        public void GetRecordsWrapsScalarAndDBNullParamsAndPassesArrays() {
            using KSoOhabi server = LoggedIn();
            object parameters = 5;
            // The scalar 5 reaches the server as {5}, and recsOut is 1 because StandIn returns the
            // length of the params array.
            Assert.Equal(new object[] { 5 }, GetRecords(server, "p", ref parameters, out int recsOut)[2]);
            Assert.Equal(1, recsOut);
            // After the call, the caller's ref argument is expected to hold an empty string.
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // DBNull is expected to reach the server as a one-element array holding an empty
            // string.
            Assert.Equal(new object[] { "" }, GetRecords(server, "p", ref parameters, out _)[2]);
            parameters = new object[] { 1, "a" };
            Assert.Equal(new object[] { 1, "a" }, GetRecords(server, "p", ref parameters, out recsOut)[2]);
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void ApplyUpdatesReturnsDBNullForANullReplyAndIsNotResentAfterATimeout() {
            using KSoOhabi server = LoggedIn();
            object owner = null;
            // StandIn returns null here, and the client is expected to hand it to the caller as
            // DBNull. Owner comes back as the Delta, because StandIn copies Delta into OwnerData.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("p", new object[] { 1, 2 }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { 1, 2 }, owner);
            AssertNotResentAfterATimeout(server, () => server.AS_ApplyUpdates("p", new object[] { 3 }, 0, out _, ref owner));
        }

        [Fact]
        public void DataRequestSendsArraysAsTheyAreAndDBNullAsEmpty() {
            using KSoOhabi server = LoggedIn();
            Assert.Equal(new object[] { 1, "x" }, server.AS_DataRequest("p", new object[] { 1, "x" }));
            // As in AS_GetRecords, DBNull is expected to arrive as {""}.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void ProviderNamesAndParamsAreThoseThatGetRecordsRecorded() {
            using KSoOhabi server = LoggedIn();
            object parameters = 7;
            GetRecords(server, "a", ref parameters, out _);
            parameters = 8;
            GetRecords(server, "b", ref parameters, out _);
            // StandIn builds this list from the providers that GetRecords recorded in the current
            // session, joined by commas.
            Assert.Equal("a,b", server.AS_GetProviderNames());
            object owner = null;
            // The recorded params are the wrapped array {7}, not the scalar that was passed in.
            Assert.Equal(new object[] { 7 }, server.AS_GetParams("a", ref owner));
        }

        [Fact]
        public void RowRequestAndExecuteReturnOwnerData() {
            using KSoOhabi server = LoggedIn();
            object owner = null;
            Assert.Equal("row", server.AS_RowRequest("p", "row", 3, ref owner));
            // StandIn copies RequestType into OwnerData, so 3 comes back through the ref argument.
            Assert.Equal(3, owner);
            object parameters = new object[] { 1 };
            server.AS_Execute("p", "delete", ref parameters, ref owner);
            Assert.Equal("delete", owner);
        }

        [Fact]
        public void GenericSeesTheCompanyThatAsignaEmpresaSet() {
            using KSoOhabi server = LoggedIn();
            server.AsignaEmpresa(new object[] { "E01" });
            // StandIn returns the input length, 2, and puts the session's user and company in
            // front of the input.
            Assert.Equal(2, server.Generic(new object[] { 1, 2 }, out object dataOut));
            Assert.Equal(new object[] { "ana", "E01", 1, 2 }, dataOut);
            server.Generic(DBNull.Value, out dataOut);
            // DBNull is turned into {""} here too, so only one item follows the user and the
            // company.
            Assert.Equal(new object[] { "ana", "E01", "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerClock() {
            using KSoOhabi server = LoggedIn();
            // The client and StandIn run on the same machine, so a one-minute margin on either
            // side is enough.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasPassesTheServiceFaultTextAlone() {
            using KSoOhabi server = LoggedIn();
            server.ActualizarSalidas("P01");
            // Assert.Equal, unlike the EndsWith used for timeouts, checks that the fault reason
            // arrives with no prefix.
            Assert.Equal("program code required", Assert.Throws<COMException>(() => server.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArregloNeedsAnArray() {
            using KSoOhabi server = LoggedIn();
            server.BuscarPathProgramaArreglo(new object[] { "P01" }, "x", "T", "U", out object dataOut);
            Assert.Equal(new object[] { new object[] { "P01" }, "x", "T", "U" }, dataOut);
            // A string given where the program array is expected must fail with a COMException.
            Assert.Throws<COMException>(() => server.BuscarPathProgramaArreglo("P01", "x", "T", "U", out _));
        }

        [Fact]
        public void GenerarRMTCountsOnOneConnection() {
            using KSoOhabi server = LoggedIn();
            // The counter lives in StandIn's per-session instance, so it starts at 1 on each new
            // connection.
            Assert.Equal(1, server.GenerarRMT(new object[0]));
            Assert.Equal(2, server.GenerarRMT(new object[0]));
        }

        [Fact]
        public void EjecutarSQLRefusesAnEmptyStatementAndIsNotResentAfterATimeout() {
            using KSoOhabi server = LoggedIn();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out _));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Equal("SQL required", error);
            AssertNotResentAfterATimeout(server, () => server.EjecutarSQL(new object[] { "insert" }, out _, out _));
        }

        [Fact]
        public void CallsBeforeLoginAreRefused() {
            using KSoOhabi server = Open();
            // StandIn raises a fault when no user is logged in, and its text is expected to be the
            // whole exception message.
            Assert.Equal("not logged in", Assert.Throws<COMException>(() => server.GenerarRMT(new object[0])).Message);
        }

        #endregion

        #region reconnects and disposal

        [Fact]
        public void GetRecordsAndEjecutarSQLReplayTheLoginAfterADrop() {
            using KSoOhabi server = LoggedIn();
            // The restart drops the session, and the new process has no login. GetRecords can
            // succeed only if the client logs in again with the credentials it kept.
            standIn.Restart("secret");
            object parameters = 5;
            // Index 0 is the provider that StandIn echoes back, which shows the call went through
            // after the login was replayed.
            Assert.Equal("p", GetRecords(server, "p", ref parameters, out _)[0]);
            standIn.Restart("secret");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out _, out _));
        }

        [Fact]
        public void GenericAndBuscarFechaServidorDoNotReconnectAndDisposeAborts() {
            // There is no using block here: the test calls Dispose itself after the channel has
            // failed, and that call must not throw.
            KSoOhabi server = LoggedIn();
            standIn.Restart("secret");
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[0], out _)).Message);
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            server.Dispose();
        }

        [Fact]
        public void ARefusedReplayIsThrown() {
            using KSoOhabi server = LoggedIn();
            try {
                // The new process accepts only the password other, so the client's replayed login
                // with secret is refused.
                standIn.Restart("other");
                object parameters = 5;
                // The refusal text from ProgramLogin is expected to be thrown as the message of a
                // COMException.
                Assert.Equal("login refused", Assert.Throws<COMException>(() => GetRecords(server, "p", ref parameters, out _)).Message);
            } finally {
                standIn.Restart("secret");
            }
        }

        [Fact]
        public void ProgramLoginReportsAnUnreachableServer() {
            using KSoOhabi server = Open(StandInFixture.FreePort());
            // With nothing listening, ProgramLogin still returns 0. The failure shows instead as
            // dataOut being 0 and a non-empty error text.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out string error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesAnOpenChannel() {
            // Disposed explicitly, so the test can check that calls fail afterwards.
            KSoOhabi server = LoggedIn();
            server.Dispose();
            Assert.Throws<COMException>(() => server.GenerarRMT(new object[0]));
        }

        #endregion
    }
}
