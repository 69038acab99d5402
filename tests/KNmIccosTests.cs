using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmIccosBD;
using Midas;
using Xunit;

namespace KNmIccosBD.Tests
{
    // Drives KNmIccos as a COM client does, against the stand-in server hosted on a free loopback port.
    public class KNmIccosTests : IDisposable
    {
        /// <summary>
        /// Kept after the constructor so that Restart reopens the host where the client's
        /// configured address still points.
        /// </summary>
        readonly int port;
        /// <summary>
        /// Not readonly because Restart replaces the host.
        /// </summary>
        ServiceHost host;
        readonly KNmIccos server = new KNmIccos();
        /// <summary>
        /// Both properties return the same object, which compiles only because KNmIccos implements
        /// IKNmIccos and Midas.IAppServer.
        /// </summary>
        IKNmIccos client { get { return server; } }
        IAppServer midas { get { return server; } }

        public KNmIccosTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped again so
            // ServiceHost can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // global:: is needed because AppServer names both the namespace and the class inside
            // it.
            host = global::AppServer.AppServer.Open(port);
            client.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for open sessions as Close
            // does.
            host.Abort();
        }

        int Login(string user, out object dataOut, out string error)
        {
            return client.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        void Restart()
        {
            // Closing the host severs the client's session, so the next call meets a dropped
            // connection.
            host.Close();
            host = global::AppServer.AppServer.Open(port);
        }

        [Fact]
        public void Login_AcceptedRefusedAndServerGone()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Contains("validos", error);

            // With no host listening, login still returns 0 and reports the failure only through
            // error.
            host.Close();
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void SessionCalls_AnswerFromTheServer()
        {
            Login();
            object dataOut;
            string error;
            // The company set here is echoed by EjecutarSQL ahead of the SQL text, giving {"07",
            // "SELECT 1"}.
            client.AsignaEmpresa(new object[] { "07" });
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "07", "SELECT 1" }, (object[])dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.NotEmpty(error);

            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
            // DBNull.Value in place of an array yields count 1 and the echoed array {""}.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);

            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            client.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "adm", "ana", out dataOut);
            Assert.Equal(new object[] { System.IO.Path.Combine("adm", "nomina.exe") }, (object[])dataOut);
        }

        [Fact]
        public void SessionCalls_ErrorsBecomeComExceptions()
        {
            Login();
            object dataOut;
            // Passing a string where an array is expected fails with a COMException whose message
            // names InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() =>
                client.BuscarPathProgramaArreglo("nomina", "", "adm", "ana", out dataOut)).Message);
            Assert.Contains("vacio", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void MidasCalls_ReachTheProviders()
        {
            Login();
            byte[] packet = { 1, 2, 3 };
            int count;
            object owner = null;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("dspPruebas", packet, 0, out count, ref owner));

            object parameters = DBNull.Value;
            Assert.Equal(packet, midas.AS_GetRecords("dspPruebas", -1, out count, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
            Assert.Equal("SELECT", owner);

            Assert.Contains("dspPruebas", (string)midas.AS_GetProviderNames());
            Assert.Equal("", midas.AS_DataRequest("dspPruebas", DBNull.Value));
            // An unknown provider faults on the server, and its text reaches the COMException
            // message.
            Assert.Contains("desconocido", Assert.Throws<COMException>(() => midas.AS_GetParams("dspOtro", ref owner)).Message);

            Assert.Equal(packet, midas.AS_RowRequest("dspPruebas", packet, 4, ref owner));
            Assert.Equal(4, owner);
            midas.AS_Execute("dspPruebas", "UPDATE", ref parameters, ref owner);
            Assert.Equal("UPDATE", parameters);
        }

        [Fact]
        public void DroppedConnection_LogsInAgainOrReportsInactivity()
        {
            Login();
            byte[] packet = { 9 };
            int count;
            object owner = null, parameters = DBNull.Value, dataOut;
            string error;
            midas.AS_ApplyUpdates("dspRelogin", packet, 0, out count, ref owner);

            Restart();
            // Succeeds after the restart although the new session has no user, so KNmIccos logs in
            // again and repeats this read.
            Assert.Equal(packet, midas.AS_GetRecords("dspRelogin", -1, out count, 0, "", ref parameters, ref owner));
            // Updates and statements that may have reached the server are not sent again.
            Restart();
            // After a drop an update is not repeated; the call fails with a message ending in
            // "ingrese nuevamente".
            Assert.EndsWith("ingrese nuevamente", Assert.Throws<COMException>(
                () => midas.AS_ApplyUpdates("dspRelogin", new byte[] { 8 }, 0, out count, ref owner)).Message);
            // Still returns the first packet {9}, so the rejected {8} never reached the store.
            Assert.Equal(packet, midas.AS_GetRecords("dspRelogin", -1, out count, 0, "", ref parameters, ref owner));
            Restart();
            Assert.EndsWith("ingrese nuevamente", Assert.Throws<COMException>(
                () => client.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error)).Message);
            // The same statement succeeds when called again, so the session is back by then.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
            Assert.Equal("SELECT 2", ((object[])dataOut)[1]);
            Restart();
            // AS_DataRequest is likewise not repeated after a drop.
            Assert.EndsWith("ingrese nuevamente", Assert.Throws<COMException>(() => midas.AS_DataRequest("dspRelogin", DBNull.Value)).Message);
        }

        [Fact]
        public void CallWithoutLogin_ReportsTheServerText()
        {
            object dataOut;
            string error;
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() =>
                client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            Login();
            // After Dispose, any further call fails with a COMException.
            server.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
