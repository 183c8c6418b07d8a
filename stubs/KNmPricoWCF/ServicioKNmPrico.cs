// Stand-in for the application server, which can't be had here (a whole server with its
// database). It serves IKNmPricoWCF on net.tcp on this machine, prints one line for each call it
// gets and computes every answer from what it got. Answers in object-typed slots are texts,
// numbers or null, because Mono's WCF can't carry arrays there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPricoBD.ServiceReference;

namespace KNmPricoWCF
{
    // Mono's host hands a FaultException's own message to the client only when exception details
    // are included; otherwise the client gets a generic internal-error fault.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmPrico : IKNmPricoWCF
    {
        // Rows of each provider, shared by every session so that they outlive a reconnect.
        private static readonly Dictionary<string, List<object>> g_Proveedores = new Dictionary<string, List<object>>();
        // Every call received, as printed.
        public static readonly List<string> g_Llamadas = new List<string>();
        // Milliseconds that the next call waits before it is served, so that a test can make the
        // client time out while the server still does the work.
        public static int g_iDemora;
        private string g_stUsuario;

        public static void Main(string[] args)
        {
            ServiceHost oHost = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8733);
            Console.WriteLine("KNmPricoWCF en " + oHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int iPuerto)
        {
            ServiceHost oHost = new ServiceHost(typeof(ServicioKNmPrico));
            oHost.AddServiceEndpoint(typeof(IKNmPricoWCF), new NetTcpBinding(), "net.tcp://localhost:" + iPuerto + "/KNmPricoWCF");
            oHost.Open();
            return oHost;
        }

        /// <summary>
        /// Prints the call and, but for ProgramLogin, refuses it when the session has not logged in.
        /// </summary>
        private void Recibir(string pStOperacion, params object[] pArgumentos)
        {
            string stLinea = pStOperacion + "(" + string.Join(", ", pArgumentos.Select(Texto)) + ")";
            lock (g_Llamadas)
            {
                g_Llamadas.Add(stLinea);
            }
            Console.WriteLine(stLinea);
            Thread.Sleep(Interlocked.Exchange(ref g_iDemora, 0));
            if (g_stUsuario == null && pStOperacion != "ProgramLogin")
            {
                throw new FaultException("Se requiere iniciar sesion antes de " + pStOperacion);
            }
        }

        private static string Texto(object pValor)
        {
            object[] oMatriz = pValor as object[];
            return oMatriz == null ? Convert.ToString(pValor) : "[" + string.Join(";", oMatriz.Select(Texto)) + "]";
        }

        private static List<object> Filas(string pStProveedor)
        {
            List<object> oFilas;
            if (!g_Proveedores.TryGetValue(pStProveedor ?? "", out oFilas))
            {
                throw new FaultException("El proveedor " + pStProveedor + " no tiene registros");
            }
            return oFilas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", new object[] { pDataIN });
            string stUsuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string stClave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = null;
            pStError = "";
            if (stUsuario == "" || stClave == "")
            {
                pStError = "Falta el usuario o la clave";
                return 1;
            }
            g_stUsuario = stUsuario;
            pDataOUT = new object[] { stUsuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            string stCarpeta = AppDomain.CurrentDomain.BaseDirectory;
            pDataOUT = pArrPrograma.Select(o => (object)(Path.Combine(stCarpeta, o + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", new object[] { pDataIN });
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length == 0 || Convert.ToString(pDataIN[0]) == "")
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (g_Proveedores)
            {
                if (!g_Proveedores.ContainsKey(ProviderName))
                {
                    g_Proveedores[ProviderName] = new List<object>();
                }
                g_Proveedores[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (g_Proveedores)
            {
                List<object> oFilas = Filas(ProviderName);
                object[] oLeidas = oFilas.Take(Count == -1 ? oFilas.Count : Count).ToArray();
                RecsOut = oLeidas.Length;
                return string.Join("\n", oLeidas);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            lock (g_Proveedores)
            {
                return string.Join(";", g_Proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName, OwnerData);
            lock (g_Proveedores)
            {
                return Filas(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }
    }
}
