/*
 * Bridges COM clients to a WCF session service. Each IAppServer and IAppServerProxy method
 * reshapes its COM arguments into the object[] forms the IKNmRrcswWCF contract takes, forwards
 * them over the channel held in com, and turns failures into COMException. Set_Appserver has to
 * run first, because com starts null. ProgramLogin keeps its input in g_data_in. After a
 * CommunicationException, several methods call InicializaServer, which reuses that input and the
 * stored server and port to rebuild the channel and log in again; the method then repeats its call
 * once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
   
using Midas;
using KNmRrcswBD.ServiceReference;

namespace KNmRrcswBD
{
    [Guid("137EDD06-E7F6-42A0-99EA-A252013E1DE2"), ComVisible(true), ProgId("KNmRrcswBD.KNmRrcsw"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRrcsw : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Put after the exception type name when a timeout is reported, and in Generic and the
        /// later proxy methods also when the connection drops. The AS_ methods and Generic join the
        /// two with no space; the methods after Generic use two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Client channel for the service. It is null until Set_Appserver runs, is replaced there
        /// on every reconnect, and is cast to IClientChannel by Set_Appserver and Dispose.
        /// </summary>
        private IKNmRrcswWCF com;
        /// <summary>
        /// Login input saved by the latest ProgramLogin call and replayed by InicializaServer.
        /// g_data_out and g_Txterror only receive the outputs of that replay, and g_Txterror
        /// becomes the COMException text when the replay returns 1.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint kept from the last Set_Appserver, so that InicializaServer can build a fresh
        /// channel to the same place.
        /// </summary>
        string g_server;
        string g_port;

        #region IAppServer Members

        /// <summary>
        /// Retries once on a dropped connection; a timeout is reported with Message and not retried,
        /// as the server may already have applied the updates. A failure during the retry escapes
        /// the catch blocks uncaught and is not wrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back as DBNull.Value, which COM interop passes as a null
                // variant instead of an empty one.
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                // Errors raised by the service keep only their own message, with no type name in
                // front.
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer throws COMException when the replayed login returns 1.
                // Otherwise the same arguments are sent once more on the new channel.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception vError)
            {
                // Any other failure, such as a NullReferenceException when com is still null,
                // becomes the type name followed directly by the message.
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        /// <summary>
        /// Retries once on a dropped connection or timeout, after reconnecting and logging in again;
        /// Params is always reset to an empty string after a successful call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // Turning DBNull into an empty string means the service receives [""] rather than
            // [DBNull].
            if (Params is System.DBNull)
                Params = "";

            // The contract wants object[]. An array is passed as it is, and any single value is
            // wrapped, so 5 becomes [5] and null becomes [null].
            object[] vParams;
            if ((Params is object[]) && (!(Params is System.DBNull)))
                vParams = (object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }            

            try
            {
                // The service may write values back into vParams, but they never reach the caller,
                // because Params is overwritten instead.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // A failure during this retry, or during the retry above, is thrown to the caller
                // as it is and is not turned into a COMException.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return result;
            }            
            catch (Exception vError)
            {
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try, so that the retry below can resend the same converted
            // array.
            object[] vData = null;
            try
            {
                // Only DBNull is converted here. Any other non-array value fails the cast, and the
                // last catch reports it as InvalidCastException text; null passes through as a
                // null array.
                if (!(Data is System.DBNull))
                    vData = (object[])Data;
                else
                {
                    vData = new object[1];
                    vData[0] = "";
                }

                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the session and resends once. A failure in this second call is not
                // wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }            
            catch (Exception vError)
            {
                throw new System.Runtime.InteropServices.COMException(vError.GetType().FullName + vError.Message);
            }
        }

        /// <summary>
        /// AS_GetProviderNames, AS_GetParams and AS_RowRequest follow the AS_DataRequest pattern
        /// but convert no arguments: one retry after a dropped connection, and no retry after a
        /// timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }            
            catch (Exception vError)
            {
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }            
            catch (Exception vError)
            {
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                // Row is forwarded as it arrived. The contract lists object[] as a known type, so
                // an array can be serialized inside it.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }            
            catch (Exception vError)
            {
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        /// <summary>
        /// A dropped connection is reported with its own message instead of reconnecting, so this
        /// class never sends the command a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException vFault)
            {
                throw new System.Runtime.InteropServices.COMException(vFault.Message);
            }
            catch (System.ServiceModel.CommunicationException vCommunicationError)
            {
                throw new System.Runtime.InteropServices.COMException(vCommunicationError.Message);
            }
            catch (System.TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }            
            catch (Exception vError)
            {
                throw new COMException(vError.GetType().FullName + vError.Message);
            }
        }

        #endregion

        #region IAppServerProxy Members

        /// <summary>
        /// Saved before the cast, so InicializaServer replays this input on every later reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                // A non-array input fails here and is reported with its message only.
                object[] l_data_in = (object[])p_data_in;
                object[] lOut;
                int lRet = com.ProgramLogin(l_data_in, out lOut, out p_txtError);
                p_data_out = lOut;
                return lRet;                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                // Lost connections and timeouts do not throw. The result is 0, p_data_out is the
                // boxed integer 0 and p_txtError is the exception text. InicializaServer only
                // treats 1 as failure, so a replayed login that ends this way still lets the
                // retried call go ahead.
                p_data_out = 0;
                p_txtError = ex1.Message;
                return 0;
            }
            catch (System.TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""], and any other value must already be an object[]. Neither a
        /// dropped connection nor a timeout is retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            try
            {
                object[] l_pDataIN;
                if (pDataIN is System.DBNull)
                {
                    l_pDataIN = new object[1];
                    l_pDataIN[0] = "";
                }
                else
                    l_pDataIN = (object[])pDataIN;

                object[] lOut;
                int lRet = com.Generic(l_pDataIN, out lOut);
                pDataOUT = lOut;
                return lRet;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here through AsignaEmpresa, every failure is reported and never retried. The type
        /// name is joined to Message, or to the exception text, with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[] or null. Unlike in Generic, a DBNull here fails
                // the cast.
                object[] l_pArrPrograma = (object[])pArrPrograma;
                object[] lOut;
                com.BuscarPathProgramaArreglo(l_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lOut);
                // Only the output array comes back, because the service call has no result value.
                pDataOUT = lOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // There is no DBNull handling here, unlike in Generic, so DBNull fails the cast
                // and becomes a COMException.
                object[] l_pDataIN = (object[])pDataIN;

                // The integer from the service is returned unchanged.
                return com.GenerarRMT(l_pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                object[] l_pDataIN = (object[])pDataIN;

                com.AsignaEmpresa(l_pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once on a dropped connection after reconnecting and logging in again, like
        /// AS_ApplyUpdates; a timeout is reported with Message and not retried, as the server may
        /// already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] l_pDataIN = (object[])pDataIN;

                object[] lOut;
                int lRet = com.EjecutarSQL(l_pDataIN, out lOut, out pStError);
                pDataOUT = lOut;
                return lRet;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again first. If that login returns 1, its error text is
                // thrown instead of running the statement.
                InicializaServer();
                // The array is cast again because l_pDataIN from the try block is out of scope
                // inside the catch.
                object[] l_pDataIN = (object[])pDataIN;

                object[] lOut;
                // A failure in this second call escapes unwrapped.
                int lRet = com.EjecutarSQL(l_pDataIN, out lOut, out pStError);
                pDataOUT = lOut;
                return lRet;
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces com with a new channel to the server and port and aborts any previous
        /// channel.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            // The endpoint is stored before the channel is built, so a later InicializaServer
            // targets it even if building fails here.
            g_server = server;
            g_port = port;
            IKNmRrcswWCF previous = com;
            // The new channel is created before the old one is touched, so an exception here
            // leaves com on the previous channel.
            com = new KactusDiscovery.ServiceWrapper<IKNmRrcswWCF>(server,port).Channel;
            // Abort drops the old session at once without waiting for the server, and unlike Close
            // it does not throw when that channel is faulted.
            if (previous != null)
                ((System.ServiceModel.IClientChannel)previous).Abort();
        }

        /// <summary>
        /// Called only from the handlers that retry. It replaces the channel and replays the saved
        /// login, and its caller then repeats the request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            // Only a return of 1 aborts. A 0 from the dropped-connection or timeout handling in
            // ProgramLogin passes, and the caller's retry then succeeds or fails on its own.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion
       
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
       
        #region IDisposable Members

        public void Dispose()
        {
            // Close on a faulted channel throws, so a faulted channel is aborted instead.
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        #endregion
    }
}
