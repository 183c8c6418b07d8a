/*
 * Exposes a WCF service client to COM callers: a COM-visible class implements both its own
 * interface and Midas.IAppServer. Each member casts variant-style arguments to object[] where the
 * contract needs it, forwards the call over one shared channel, and turns failures into
 * COMException. Set_Appserver must run first to build the channel and store the server and port,
 * and ProgramLogin then stores the login input. On a CommunicationException several members call
 * InicializaServer, which rebuilds the channel, replays the login from those stored fields and
 * then repeats the call once. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPricoBD.ServiceReference;

namespace KNmPricoBD
{
    /// <summary>
    /// Contract that COM clients bind to. Array arguments are typed object so they cross as
    /// variants, and the implementation casts them to object[] before calling the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("6CF4DEB7-3745-480B-88F5-FDB987D75CDE")]
    public interface IKNmPrico
        {
            /// <summary>
            /// Must be called before any other member, because every forwarding member uses the
            /// channel it creates and that field is null until then.
            /// </summary>
            void Set_Appserver(string valueA, string valueB);
            int  ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
            int  Generic(object pDataIN, out object pDataOUT);
            DateTime BuscarFechaServidor();
            void ActualizarSalidas(string pStCodProg);
            void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
            int GenerarRMT(object pDataIN);
            void AsignaEmpresa(object pDataIN);
            int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        }

    /// <summary>
    /// AutoDual makes COM generate a dual class interface over the public members, so members
    /// outside IKNmPrico, such as the AS_ methods, are reachable from COM too.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPricoBD.KNmPrico")]
    [Guid("9F966D80-3EFE-4C8B-9AB2-51FF1566962E")]
    public class KNmPrico : IKNmPrico, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Single channel shared by every call. A reconnect in one method replaces it for all later
        /// calls. It is replaced by Set_Appserver and released by Dispose.
        /// </summary>
        private IKNmPricoWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again on a new
        /// channel. g_data_out and g_Txterror receive the results of that replayed login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port last given to Set_Appserver, reused when reconnecting.
        /// </summary>
        private string g_stServidor;
        private string g_stPuerto;
        /// <summary>
        /// Text appended after the exception type name in timeout and connection errors. In the AS_
        /// methods and Generic it follows the name directly, e.g. "System.TimeoutException" plus
        /// this text; in the later methods two spaces come between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region IAppServer

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it, so
        /// server-side faults are reported rather than retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            
            object oReturn;
            try
            {
                oReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);
                if (oReturn == null)
                {
                    // COM interop marshals DBNull.Value as a null variant, whereas a null
                    // reference would arrive as an empty one.
                    return System.DBNull.Value;
                }
                else
                {
                    return oReturn;
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                       // On connection loss the channel is rebuilt, the login replayed, and the
                       // delta sent once more. Anything thrown by this retry leaves the method
                       // unwrapped, because sibling catch clauses do not cover code inside a catch
                       // block.
                       InicializaServer();
                       oReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);
                       if (oReturn == null)
                       {
                           return System.DBNull.Value;
                       }
                       else
                       {
                           return oReturn;
                       }
            }
            catch (TimeoutException e)
            {
                       // The server may have applied the delta before the client timed out, so it
                       // is not sent again: the channel is recreated and the timeout is reported.
                       InicializaServer();
                       throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Params is normalised into an object[] for the contract. An existing array is passed
        /// through, DBNull becomes {""}, and any other value v becomes {v}; e.g. Params = 5 is sent
        /// as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }
            if ((Params is System.DBNull))
            {
                Params = "";
            }
            object[] oMatriz;
            if (Params is object[] && !(Params is System.DBNull))
            {
                oMatriz = (object[])Params;
            }
            else
            {
                oMatriz = new object[1];
                oMatriz[0] = Params;
            }
            object oReturn;
            try
            {
                oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,Options, CommandText, ref oMatriz, ref OwnerData);
                // Params always comes back to the caller as an empty string; whatever the service
                // writes into oMatriz is not copied out.
                Params = "";
                return oReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                       InicializaServer();
                       oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,Options, CommandText, ref oMatriz, ref OwnerData);
                       Params = "";
                       return oReturn;
            }
            catch (TimeoutException)
            {
                       // Unlike the other members, a timeout here also reconnects and repeats the
                       // request, exactly as for connection loss.
                       InicializaServer();
                       oReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,Options, CommandText, ref oMatriz, ref OwnerData);
                       Params = "";
                       return oReturn;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Data must be an object[] unless it is DBNull, which is sent as {""}. The cast runs
        /// before the try block, so a non-array Data surfaces as an unwrapped InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] oMatriz;
            if (!(Data is System.DBNull))
            {
                oMatriz = (object[])Data;
            }
            else
            {
                oMatriz = new object[1];
                oMatriz[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, oMatriz);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                        InicializaServer();
                        return com.AS_DataRequest(ProviderName, oMatriz);
            }
            catch (TimeoutException e)
            {
                 // A timeout is reported without reconnecting or retrying, as in the next three
                 // members.
                 throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }                
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                       InicializaServer();
                       return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                 throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                        InicializaServer();
                        return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                 throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row goes to the contract as object, so no array conversion is done here, unlike
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                        InicializaServer();
                        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                 throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ members, connection loss is not retried here. It is reported with
        /// the exception's own message, and the channel is left as it was.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                 throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                 throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        #endregion
       
        public KNmPrico()
        {
        }
        
        /// <summary>
        /// Rebuilds the channel from the stored server and port, then replays the stored login on
        /// it. Since the contract requires a session, the new channel starts a fresh server
        /// session. Only a return of 1 counts as failure. ProgramLogin returns 0 with the error
        /// text when the channel itself fails, so that case does not throw here. Earlier
        /// Set_Appserver and ProgramLogin calls must have filled the stored fields.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_stServidor, g_stPuerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // The error text from the replayed login becomes the COM error message.
                throw new COMException(g_Txterror);
            }
        }
             
        /// <summary>
        /// valueA and valueB are passed to ServiceWrapper unchanged and stored for
        /// InicializaServer.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_stServidor = valueA;
            g_stPuerto = valueB;
            // The channel being replaced is released first.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Each call builds a new channel, even for the same server and port. The cast to
            // IClientChannel elsewhere relies on this channel object implementing it, as WCF
            // channel proxies do.
            com = new ServiceWrapper<IKNmPricoWCF>(valueA, valueB).Channel;
        }
        
        /// <summary>
        /// Stores p_data_in before the cast, so the input is kept for reconnection even if the call
        /// fails. On connection loss or timeout it does not throw: it returns 0, sets p_data_out to
        /// the boxed integer 0 and sets p_txtError to the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value fails the cast, which is raised
                // as a COMException carrying only the cast message.
                object[] vDataIn = (object[])p_data_in;
                object[] vDataOut;
                int iReturn = com.ProgramLogin(vDataIn, out vDataOut, out p_txtError);
                p_data_out = vDataOut;
                return iReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message; 
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }
        /// <summary>
        /// DBNull input is sent as {""}; anything else must be an object[], and that cast sits
        /// outside the try. Connection loss and timeout are both reported without reconnecting.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] oMatriz;
            if ((pDataIN is System.DBNull))
            {
                oMatriz = new object[1];
                oMatriz[0] = ""; 
            }else
            {
                oMatriz = (object[])pDataIN;
            }
            object[] vDataOut;
            int iReturn = 0;
            try
            {
                iReturn = com.Generic(oMatriz, out vDataOut);
                // pDataOUT is assigned only on success. Every catch below throws, which satisfies
                // the out-parameter rule.
                pDataOUT = vDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            return iReturn;
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, failures are reported without reconnecting, and messages put two
                // spaces between the exception type name and the text.
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
                
        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type becomes
        /// a COMException naming InvalidCastException followed by its message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] oMatriz = (object[])pArrPrograma;
                object[] vDataOut;
                com.BuscarPathProgramaArreglo(oMatriz, pStParams, pStTipUsua, pStCodUsua, out vDataOut);
                pDataOUT = vDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// The same cast rule applies as in BuscarPathProgramaArreglo, and the service's integer
        /// result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] oMatriz = (object[])pDataIN;
                return com.GenerarRMT(oMatriz);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] oMatriz = (object[])pDataIN;
                com.AsignaEmpresa(oMatriz);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// SQL execution is retried once after a reconnect on connection loss, and not after a
        /// timeout. The input is cast again because the first attempt may have failed before or
        /// after the cast.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string  pStError)
        {
            object[] oMatriz;
            object[] vDataOut;
            int iReturn;
            try
            {
                oMatriz = (object[])pDataIN;
                iReturn = com.EjecutarSQL(oMatriz, out vDataOut, out pStError);
                pDataOUT = vDataOut;
                return iReturn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the replayed login returns 1, a COMException is thrown from here and the
                // statement is not sent again.
                InicializaServer();
                oMatriz = (object[])pDataIN;
                iReturn = com.EjecutarSQL(oMatriz, out vDataOut, out pStError);
                pDataOUT = vDataOut;
                return iReturn;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement before the client timed out, so it is not
                // run again: the channel is recreated and the timeout is reported.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        private void OnChannelFaulted(object sender, EventArgs e)
        {
           
        }
        /// <summary>
        /// Close on a faulted channel would throw, so a faulted channel is aborted instead. Nothing
        /// happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
