#region Используемые директивы

using System;
using System.Runtime.InteropServices;
using Midas;
using KSoCovacBD.ServiceReference;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;

#endregion

namespace KSoCovacBD
{
    /// <summary>
    /// COM surface for the desktop client. The AS_ members come in through IAppServer.
    /// </summary>
    [ComVisible(true)]
    [Guid("7CE10E9C-6849-4CEB-936A-EC57381C104B")]
    public interface IKSoCovac
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    
    /// <seealso cref="System.IDisposable"/>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("414B0865-403A-45EE-95CF-4F530ED82725")]
    [ProgId("KSoCovacBD.KSoCovac")]
    [ComVisible(true)]
    public class KSoCovac : IKSoCovac, IAppServer, IDisposable
    {
        /// <summary>
        /// Session-bound proxy; the contract requires sessions. It is null until Set_Appserver
        /// runs, so every call made before that fails as a wrapped NullReferenceException.
        /// </summary>
        IKSoCovacWCF com;
        /// <summary>
        /// User-facing text shown when a call fails on timeout or lost communication in methods
        /// that do not retry. It is appended after the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host, g_port;

        /// <summary>
        /// Rebuilds the proxy and replays the last login. It assumes Set_Appserver and ProgramLogin
        /// have already run once, since both stored argument sets are reused. A login result of 1
        /// is treated as failure and surfaces the server's error text as a COMException.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin reports communication and timeout failures as a result of 0, not 1, so
            // a reconnect that cannot reach the server still returns normally here and the retry
            // that follows does the failing.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object data;
            try
            {
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned to the COM caller as DBNull.
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Retry path: rebuild the channel from the stored Set_Appserver values, log in
                // again with the stored login data, then repeat the call once. If the repeated
                // call also fails, its exception leaves this method unwrapped, because it is
                // thrown from inside a catch block.
                InicializaServer();
                data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data;
            }
            catch (TimeoutException TEX)
            {
                // The server may already have applied the delta, so it is not sent again: the
                // channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(TEX.GetType().FullName + TEX.Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is replaced by an empty string before the call.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull parameters become an empty string, so the else branch below wraps them as a
            // one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] ParamsX;
            // The WCF contract needs object[]. A single value is wrapped, so 5 becomes { 5 }.
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                ParamsX = (object[])Params;
            }
            else
            {
                ParamsX = new object[1];
                ParamsX[0] = Params;
            }
            try
            {
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsX, ref OwnerData);
                // After a successful call the caller's Params is always reset to "", so values
                // written back by the server into ParamsX are never returned to COM.
                Params = "";
                return data;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsX, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object data;
                data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsX, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }
        /// <devdoc>
        /// Allows the user to request arbitrary data under control of the Appserver layer.
        /// </devdoc>
        /// <seealso cref="IAppServer.AS_DataRequest"/>
        /// <param name="ProviderName">IN: The Provider to forward the request to.  If blank, then should
        /// process the Data as an administrative request.</param>
        /// 
        /// <param name="Data">IN: The OLEVariant passed as Data</param>
        /// 
        /// <returns>The data returned from the application server</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataX;

            // Anything other than DBNull must already be an object[]; otherwise the cast throws
            // outside the try block, as a plain InvalidCastException.
            if (!(Data is DBNull))
            {
                DataX = (object[])Data;
            }
            else
            {
                DataX = new object[1];
                DataX[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataX);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataX);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <devdoc>
        /// This function is called by client tier which allows the user to get list of providers.
        /// </devdoc>
        /// <seealso cref="IAppServer.AS_GetProviderNames"/>
        public object AS_GetProviderNames()
        {
            try
            {
                return (com.AS_GetProviderNames());
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_GetProviderNames());
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <devdoc>
        /// This function is called by client tier which allows the user to get the latest params
        /// from the server for a specified provider.
        /// </devdoc>
        /// <seealso cref="IAppServer.AS_GetParams"/>
        /// <param name="ProviderName">The name of the provider to retrieve the parameters for.</param>
        /// <param name="OwnerData">Allows the client to send any data to the appserver</param>
        public object AS_GetParams(System.String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }

        }

        /// <devdoc>
        /// This function is called by client tier which allows the user to make requests on the
        /// server for a particular row operation.
        /// </devdoc>
        /// <seealso cref="IAppServer.AS_RowRequest"/>
        /// <param name="ProviderName">The application specific name passed from the client
        /// to select the application server behind the appserver.</param>
        /// <param name="Row">Contains data for the current row from the client.  If this is null or
        /// empty, then the use should ignore it.  If it is of type OleVariant the server must be
        /// able to convert it to a VarArray.</param>
        /// <param name="RequestType">An application specific integer for selecting the
        /// requested action on the server.</param>
        /// <param name="OwnerData">A generic in/out place holder for any data
        /// that the client wants to send and the server to send back.</param>
        public object AS_RowRequest(System.String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        /// <devdoc>
        /// This function is called by client tier which allows the user to make requests on the
        /// server for a particular command.
        /// </devdoc>
        /// <seealso cref="IAppServer.AS_Execute"/>
        /// <param name="ProviderName">The name of the provider to execute the command against.</param>
        /// <param name="CommandText">The command text</param>
        /// <param name="Params">Optional parameters</param>
        /// <param name="OwnerData">A generic param that client can use to send any additional data.</param>
        public void AS_Execute(System.String ProviderName, System.String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }



        /// <summary>
        /// The input is stored before the cast so InicializaServer can replay the same login after
        /// a reconnect. Communication and timeout failures are turned into a result of 0, with the
        /// message in p_txtError and 0 in p_data_out, instead of being thrown. Any other failure,
        /// including a non-array input, becomes a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // This must stay ahead of the call so the data is kept even when the login itself
                // fails.
                g_data_in = p_data_in;
                object[] pDataOUT;
                int res = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return res;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            // Mono reports a dead socket as an IOException rather than a CommunicationException.
            catch (Exception Coex) when (Coex is CommunicationException || Coex is System.IO.IOException)
            {
                p_data_out = 0;
                p_txtError = Coex.Message;
                return 0;
            }
            catch (TimeoutException TEX)
            {
                p_data_out = 0;
                p_txtError = TEX.Message;
                return 0;
            }
            catch (Exception EX)
            {
                throw new COMException(EX.Message);
            }
        }

        /// <param name="pDataIN" type="object">
        /// <para>
        /// Dato IN y de ello mismo depende la procesada
        /// </para>
        /// </param>
        /// <param name="pDataOUT" type="object">
        /// <para>
        /// Set com el retorno de la funcion
        /// </para>
        /// </param>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataXX;
            // DBNull is sent as { "" }. Any other non-array input throws before the try, so it is
            // not wrapped in a COMException.
            if (pDataIN is DBNull)
            {
                pDataXX = new object[1];
                pDataXX[0] = "";
            }
            else
            {
                pDataXX = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTX;
                int res = com.Generic(pDataXX, out pDataOUTX);
                pDataOUT = pDataOUTX;
                return res;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + EX.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        /// <param name="pDataOUT" type="object">
        /// <para>
        /// Set com el retorno de la funcion
        /// </para>
        /// </param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUTX;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTX);
                pDataOUT = pDataOUTX;
                return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        /// <param name="pDataIN" type="object">
        /// <para>
        /// Dato IN y de ello mismo depende la procesada
        /// </para>
        /// </param>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        /// <param name="pDataIN" type="object">
        /// <para>
        /// Dato IN y de ello mismo depende la procesada
        /// </para>
        /// </param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException Coex)
            {
                throw new COMException(Coex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TEX)
            {
                throw new COMException(TEX.GetType().FullName + "  " + Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTX;
                int res = com.EjecutarSQL((object[])pDataIN, out pDataOUTX, out pStError);
                pDataOUT = pDataOUTX;
                return res;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry casts pDataIN again and resends the same SQL input over a new session.
                InicializaServer();//se reprogramo controlar exception y volver a solicitar datos para tener la nueva instancia del server
                object[] pDataOUTX;
                int res = com.EjecutarSQL((object[])pDataIN, out pDataOUTX, out pStError);
                pDataOUT = pDataOUTX;
                return res;
            }
            catch (TimeoutException TEX)
            {
                // The server may already have run the statement, so it is not sent again: the
                // channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(TEX.GetType().FullName + "  " + TEX.Message);
            }
            catch (Exception EX)
            {
                throw new COMException(EX.GetType().FullName + "  " + EX.Message);
            }
        }

        /// <summary>
        /// Stores both values so InicializaServer can rebuild the channel later, then replaces the
        /// current proxy. The previous proxy, usually faulted, is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKSoCovacWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, and Close would throw on it, so it is
        /// aborted instead. Does nothing if Set_Appserver was never called.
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
