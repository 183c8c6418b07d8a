using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPricoWCF;
using Xunit;

namespace KNmPricoBD.Tests
{
    /// <summary>
    /// The stand-in application server, opened in the test process on a free loopback port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        /// <summary>
        /// Not readonly: the restart test closes this host and stores a new one on the same port,
        /// and Dispose aborts whichever host is current.
        /// </summary>
        public ServiceHost Host;

        public ServidorFixture()
        {
            // Binding port 0 makes the system pick a free port; the listener is stopped at once so
            // the host can bind that same port.
            TcpListener oLibre = new TcpListener(IPAddress.Loopback, 0);
            oLibre.Start();
            Puerto = ((IPEndPoint)oLibre.LocalEndpoint).Port;
            oLibre.Stop();
            Host = ServicioKNmPrico.Abrir(Puerto);
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open sessions to close.
            Host.Abort();
        }
    }

    /// <summary>
    /// KNmPrico used as the desktop client uses it: created, connected with Set_Appserver, logged in.
    /// </summary>
    public class KNmPricoTests : IClassFixture<ServidorFixture>, IDisposable
    {
        private readonly ServidorFixture g_Servidor;
        private readonly KNmPrico g_Prico;
        /// <summary>
        /// Passed by ref to every AS_ call of a test; each test instance starts with its own null
        /// value.
        /// </summary>
        private object g_OwnerData = null;

        public KNmPricoTests(ServidorFixture pServidor)
        {
            g_Servidor = pServidor;
            // The server refuses every call but ProgramLogin until the session has logged in, so
            // each test starts from a logged-in client.
            g_Prico = Conectado("ana");
        }

        /// <summary>
        /// Mono's host may leave a new connection unread when it comes while a session closes, so
        /// the next test waits for the closes to end.
        /// </summary>
        public void Dispose()
        {
            g_Prico.Dispose();
            Thread.Sleep(200);
        }

        /// <summary>
        /// Connected but not logged in, for tests of ProgramLogin itself and of the refusal before
        /// login.
        /// </summary>
        private KNmPrico Nuevo()
        {
            KNmPrico oPrico = new KNmPrico();
            oPrico.Set_Appserver("localhost", g_Servidor.Puerto.ToString());
            return oPrico;
        }

        private KNmPrico Conectado(string pStUsuario)
        {
            KNmPrico oPrico = Nuevo();
            object oDataOUT;
            string stError;
            Assert.Equal(0, oPrico.ProgramLogin(new object[] { pStUsuario, "clave" }, out oDataOUT, out stError));
            return oPrico;
        }

        /// <summary>
        /// Counts exact lines in the server's format, where arrays go in brackets with ';' between
        /// items and null prints as empty text. For example, AsignaEmpresa(new object[] { "EMP07"
        /// }) gives "AsignaEmpresa([EMP07])". The lock is the same one the server takes when it
        /// appends.
        /// </summary>
        private static int Recibidas(string pStLinea)
        {
            lock (ServicioKNmPrico.g_Llamadas)
            {
                return ServicioKNmPrico.g_Llamadas.Count(s => s == pStLinea);
            }
        }

        [Fact]
        public void ProgramLogin_devuelve_el_usuario_o_el_error_del_servicio()
        {
            KNmPrico oPrico = Nuevo();
            object oDataOUT;
            string stError;
            Assert.Equal(0, oPrico.ProgramLogin(new object[] { "luis", "clave" }, out oDataOUT, out stError));
            Assert.Equal(new object[] { "luis" }, (object[])oDataOUT);
            // A login with an empty password comes back as return code 1 with the server's
            // message, not as an exception.
            Assert.Equal(1, oPrico.ProgramLogin(new object[] { "luis", "" }, out oDataOUT, out stError));
            Assert.Equal("Falta el usuario o la clave", stError);
            oPrico.Dispose();
        }

        [Fact]
        public void Generic_envia_los_datos_y_DBNull_como_texto_vacio()
        {
            object oDataOUT;
            Assert.Equal(2, g_Prico.Generic(new object[] { "uno", 2 }, out oDataOUT));
            Assert.Equal(new object[] { "uno", 2 }, (object[])oDataOUT);
            Assert.Equal(1, g_Prico.Generic(DBNull.Value, out oDataOUT));
            Assert.Equal(new object[] { "" }, (object[])oDataOUT);
            // A text that is neither an array nor DBNull throws InvalidCastException itself, not
            // wrapped in a COMException as BuscarPathProgramaArreglo does.
            Assert.Throws<InvalidCastException>(() => g_Prico.Generic("uno", out oDataOUT));
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Assert.InRange(g_Prico.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            g_Prico.ActualizarSalidas("SAL01");
            Assert.Equal(1, Recibidas("ActualizarSalidas(SAL01)"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_las_rutas_y_envuelve_un_dato_que_no_es_arreglo()
        {
            object oDataOUT;
            g_Prico.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "-x", "A", "ana", out oDataOUT);
            Assert.Equal(2, ((object[])oDataOUT).Length);
            Assert.EndsWith("NOM02.exe -x", (string)((object[])oDataOUT)[1]);
            COMException ex = Assert.Throws<COMException>(() => g_Prico.BuscarPathProgramaArreglo("NOM01", "", "A", "ana", out oDataOUT));
            // Here the cast failure comes wrapped: the COMException message starts with the inner
            // exception's type name.
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void GenerarRMT_devuelve_la_respuesta_del_servidor()
        {
            Assert.Equal(3, g_Prico.GenerarRMT(new object[] { "2026", "12", "01" }));
        }

        [Fact]
        public void AsignaEmpresa_llega_al_servidor()
        {
            g_Prico.AsignaEmpresa(new object[] { "EMP07" });
            Assert.Equal(1, Recibidas("AsignaEmpresa([EMP07])"));
        }

        [Fact]
        public void EjecutarSQL_devuelve_los_datos_o_el_error_del_servicio()
        {
            object oDataOUT;
            string stError;
            Assert.Equal(0, g_Prico.EjecutarSQL(new object[] { "select nombre from empleado where id = ?", 7 }, out oDataOUT, out stError));
            Assert.Equal(new object[] { "select nombre from empleado where id = ?", 7 }, (object[])oDataOUT);
            Assert.Equal(1, g_Prico.EjecutarSQL(new object[] { "" }, out oDataOUT, out stError));
            Assert.Equal("La sentencia SQL esta vacia", stError);
        }

        [Fact]
        public void AS_ApplyUpdates_escribe_filas_que_AS_GetRecords_lee()
        {
            int iCantidad;
            Assert.Equal(DBNull.Value, g_Prico.AS_ApplyUpdates("dsLeer", "fila 1", 0, out iCantidad, ref g_OwnerData));
            Assert.Equal(0, iCantidad);
            g_Prico.AS_ApplyUpdates("dsLeer", "fila 2", 0, out iCantidad, ref g_OwnerData);
            object oParams = DBNull.Value;
            // Count -1 reads every row, which the server joins with "\n". DBNull Params reaches
            // the server as an empty array, shown as [] in the checked line, and comes back as
            // empty text.
            Assert.Equal("fila 1\nfila 2", g_Prico.AS_GetRecords("dsLeer", -1, out iCantidad, 0, null, ref oParams, ref g_OwnerData));
            Assert.Equal(2, iCantidad);
            Assert.Equal("", oParams);
            Assert.Equal(1, Recibidas("AS_GetRecords(dsLeer, -1, 0, , [], )"));
            oParams = 5;
            // A single value 5 is sent as the one-item array [5], and Count 1 takes only the first
            // row.
            Assert.Equal("fila 1", g_Prico.AS_GetRecords("dsLeer", 1, out iCantidad, 0, "", ref oParams, ref g_OwnerData));
            Assert.Equal("", oParams);
            Assert.Equal(1, Recibidas("AS_GetRecords(dsLeer, 1, 0, , [5], )"));
        }

        /// <summary>
        /// The server serves the next call 2 s late, after the 1 s that g_Prico's channel waits.
        /// Mono's host may stall a new connection while a late call ends, so each case waits it out.
        /// </summary>
        private void Demorar()
        {
            // Reads the private field com of g_Prico by reflection to set its operation timeout,
            // so renaming that field breaks this helper.
            object oCanal = typeof(KNmPrico).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g_Prico);
            ((IContextChannel)oCanal).OperationTimeout = TimeSpan.FromSeconds(1);
            // The server takes this value with Interlocked.Exchange and resets it to 0, so only
            // the next call it receives is delayed.
            ServicioKNmPrico.g_iDemora = 2000;
        }

        [Fact]
        public void Tras_un_tiempo_agotado_EjecutarSQL_y_AS_ApplyUpdates_no_se_envian_de_nuevo()
        {
            object oDataOUT;
            string stError;
            int iCantidad;
            Demorar();
            COMException ex = Assert.Throws<COMException>(() => g_Prico.EjecutarSQL(new object[] { "insert into empleado values (8)" }, out oDataOUT, out stError));
            Assert.StartsWith("System.TimeoutException", ex.Message);
            // The server records a call before its delay. The 1 s timeout plus this 1.5 s wait
            // passes the 2 s delay, so a count of exactly 1 shows that the client did not send the
            // call again.
            Thread.Sleep(1500);
            Assert.Equal(1, Recibidas("EjecutarSQL([insert into empleado values (8)])"));
            Demorar();
            ex = Assert.Throws<COMException>(() => g_Prico.AS_ApplyUpdates("dsDemora", "fila", 0, out iCantidad, ref g_OwnerData));
            Assert.StartsWith("System.TimeoutException", ex.Message);
            Thread.Sleep(1500);
            // OwnerData is null and prints as empty, hence the trailing ", )".
            Assert.Equal(1, Recibidas("AS_ApplyUpdates(dsDemora, fila, 0, )"));
        }

        [Fact]
        public void AS_GetProviderNames_y_AS_GetParams_describen_los_proveedores()
        {
            int iErrores;
            g_Prico.AS_ApplyUpdates("dsNombres", "fila", 0, out iErrores, ref g_OwnerData);
            // Providers written by other tests share the server's static rows, so only membership
            // is checked.
            Assert.Contains("dsNombres", ((string)g_Prico.AS_GetProviderNames()).Split(';'));
            Assert.Equal(1, g_Prico.AS_GetParams("dsNombres", ref g_OwnerData));
        }

        [Fact]
        public void AS_DataRequest_y_AS_RowRequest_devuelven_la_respuesta_del_servidor()
        {
            Assert.Equal("a;b", g_Prico.AS_DataRequest("dsDatos", new object[] { "a", "b" }));
            // DBNull goes as an empty array, so the server joins nothing into empty text.
            Assert.Equal("", g_Prico.AS_DataRequest("dsDatos", DBNull.Value));
            Assert.Equal(1, Recibidas("AS_DataRequest(dsDatos, [])"));
            Assert.Throws<InvalidCastException>(() => g_Prico.AS_DataRequest("dsDatos", "a"));
            Assert.Equal("fila 7", g_Prico.AS_RowRequest("dsDatos", "fila 7", 1, ref g_OwnerData));
        }

        [Fact]
        public void AS_Execute_llega_al_servidor()
        {
            object oParams = "7";
            g_Prico.AS_Execute("dsEjecutar", "delete from empleado where id = ?", ref oParams, ref g_OwnerData);
            Assert.Equal(1, Recibidas("AS_Execute(dsEjecutar, delete from empleado where id = ?, 7, )"));
        }

        [Fact]
        public void Los_errores_del_servicio_llegan_como_COMException_con_su_mensaje()
        {
            KNmPrico oPrico = Nuevo();
            // The text of the server's FaultException arrives unchanged as the COMException
            // message.
            Assert.Equal("Se requiere iniciar sesion antes de BuscarFechaServidor", Assert.Throws<COMException>(() => oPrico.BuscarFechaServidor()).Message);
            oPrico.Dispose();
            object oParams = "";
            int iCantidad;
            // A provider that no AS_ApplyUpdates ever wrote has no rows on the server, which
            // faults.
            COMException ex = Assert.Throws<COMException>(() => g_Prico.AS_GetRecords("dsVacio", -1, out iCantidad, 0, "", ref oParams, ref g_OwnerData));
            Assert.Equal("El proveedor dsVacio no tiene registros", ex.Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal_y_sin_Set_Appserver_no_hace_nada()
        {
            new KNmPrico().Dispose();
            KNmPrico oPrico = Conectado("ana");
            oPrico.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => oPrico.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_se_reconectan_EjecutarSQL_AS_GetRecords_y_AS_ApplyUpdates()
        {
            int iCantidad;
            g_Prico.AS_ApplyUpdates("dsReconexion", "fila", 0, out iCantidad, ref g_OwnerData);
            KNmPrico oSql = Conectado("sql"), oLeer = Conectado("leer"), oEscribir = Conectado("escribir");
            KNmPrico oFecha = Conectado("fecha"), oLogin = Conectado("login");
            // Closing and reopening the host on the same port breaks the five sessions above. Rows
            // kept in server statics, such as those of dsReconexion, survive.
            g_Servidor.Host.Close();
            g_Servidor.Host = ServicioKNmPrico.Abrir(g_Servidor.Puerto);

            object oDataOUT;
            string stError;
            // Mono reports the lost connection as a timeout, which EjecutarSQL and AS_ApplyUpdates
            // report after reconnecting; the next call goes through the new channel.
            Assert.Throws<COMException>(() => oSql.EjecutarSQL(new object[] { "select 1" }, out oDataOUT, out stError));
            Assert.Equal(0, oSql.EjecutarSQL(new object[] { "select 1" }, out oDataOUT, out stError));
            // The count of 2 shows that the login was sent again, with the same user and password,
            // for the new channel.
            Assert.Equal(2, Recibidas("ProgramLogin([sql;clave])"));
            object oParams = "";
            // AS_GetRecords succeeds on its first call after the restart and still sees the row
            // written before it.
            Assert.Equal("fila", oLeer.AS_GetRecords("dsReconexion", -1, out iCantidad, 0, "", ref oParams, ref g_OwnerData));
            // As with EjecutarSQL, the first write after the restart reports the lost connection
            // and the second goes through.
            Assert.Throws<COMException>(() => oEscribir.AS_ApplyUpdates("dsReconexion", "fila 2", 0, out iCantidad, ref g_OwnerData));
            Assert.Equal(DBNull.Value, oEscribir.AS_ApplyUpdates("dsReconexion", "fila 2", 0, out iCantidad, ref g_OwnerData));

            // BuscarFechaServidor is not retried: the timeout reaches the caller with the inner
            // exception's type name and message.
            COMException ex = Assert.Throws<COMException>(() => oFecha.BuscarFechaServidor());
            Assert.StartsWith("System.TimeoutException", ex.Message);
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

            // On the broken session ProgramLogin returns 0, with oDataOUT 0 and a non-empty error
            // text, instead of throwing.
            Assert.Equal(0, oLogin.ProgramLogin(new object[] { "login", "clave" }, out oDataOUT, out stError));
            Assert.Equal(0, oDataOUT);
            Assert.False(string.IsNullOrEmpty(stError));
            foreach (KNmPrico oPrico in new[] { oSql, oLeer, oEscribir, oFecha, oLogin })
            {
                oPrico.Dispose();
            }
        }
    }
}
