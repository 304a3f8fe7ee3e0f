using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using ValreviaDiscovery;
using AppServerClient.ServiceReference;

namespace AppServerClient
{
    /// <summary>
    /// COM-facing client that forwards each call to the application server over a WCF channel. The
    /// Guid and ProgId are what registered clients look up, so changing either breaks callers
    /// already bound to them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A5FDD9F2-0A93-4436-979C-B557CC139CDC")]
    [ProgId("KNmNosldBD.KNmNosld")]
    public class KNmNosld : IAppServer, IDisposable,IAppServerProxy
     {
        /// <summary>
        /// The contract requires a session, so each new channel starts a fresh server session. That
        /// is why a reconnect must log in again before the failed call is repeated.
        /// </summary>
        IAppServerContract com;
        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can replay it. g_data_out and
        /// g_Txterror only receive the replayed login's results.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, kept so a reconnect opens the
        /// channel with the same settings.
        /// </summary>
        string g_host; 
        string g_port;

        /// <summary>
        /// Text reported to COM callers when a timeout or communication failure is not retried. It
        /// is appended directly after the exception type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmNosld()
        {
        }


        /// <summary>
        /// Rebuilds the channel and replays the stored login. Set_Appserver and ProgramLogin must
        /// have run before, or the stored values are still unset. A login result of 1 is raised as
        /// a COMException carrying the server's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin stores its input again here, so g_data_in keeps the same replayed
            // value.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Aborts the previous channel, ending its server session, before it is replaced.
            if (com != null) { ((IClientChannel)com).Abort(); }
            com = new ServiceWrapper<IAppServerContract>(host, port).Channel;
        }

        #region IAppServer members

        /// <summary>
        /// Retries once after a communication failure, with a new channel and a fresh login. A
        /// timeout is reported with the inactivity text, as the server may have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object lo_return;
            try
            {
                lo_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull so the COM caller receives an empty variant rather
                // than a null reference.
                if (lo_return == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lo_return;
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // An exception thrown in this catch block is not caught by the sibling catch
                // blocks. A failure during the retry therefore leaves the method as is, not as a
                // COMException.
                InicializaServer();
                lo_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (lo_return == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lo_return;
                }
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments to the shapes the contract needs, then calls the server. On
        /// a communication failure or timeout it retries once after a reconnect and login.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string before the call.
            if (CommandText == null) { CommandText = ""; }
            // DBNull Params becomes an empty string, which the next step wraps as [""].
            if (Params is DBNull) { Params = ""; }

            object[] Params_arr;
            // The contract takes object[]. A lone value is wrapped, so "abc" becomes ["abc"],
            // while an array passes through unchanged.
            if (Params is object[])
                Params_arr = (object[])Params;
            else {
                Params_arr = new object[1];
                Params_arr[0] = Params;
            }               

            try
            {
                object lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arr, ref OwnerData);
                // Params is always returned to the caller as an empty string, whatever the server
                // sent back through Params_arr.
                Params = "";
                return lo_return;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arr, ref OwnerData);
                Params = "";
                return lo_return;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object lo_return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arr, ref OwnerData);
                Params = "";
                return lo_return;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast sits outside the try, so any other type
        /// fails before the call is made.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_arr;

            if (Data is DBNull == false)
                Data_arr = (object[])Data;
            else {
                // DBNull is sent as a one-element array holding an empty string.
                Data_arr = new object[1];
                Data_arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Data_arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here. A timeout is reported with the
                // inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_arr);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a communication failure. A timeout is reported with the
        /// inactivity text, not retried.
        /// </summary>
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
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames: a communication failure reconnects and retries
        /// once, a timeout does not.
        /// </summary>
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
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames: a communication failure reconnects and retries
        /// once, a timeout does not.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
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
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retried. Every failure reaches the caller as a COMException.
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
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IAppServer for VB6

        /// <summary>
        /// Ejecuta el login del usuario en el WCF
        /// </summary>
        /// <param name="p_data_in">Parametros ingreso</param>
        /// <param name="p_data_out">Parametros retorno</param>
        /// <param name="p_txtError">Error en caso de que exista</param>
        /// <returns>1 o 0</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Login input is stored before the call, so a later reconnect replays it even if this
            // attempt fails.
            try
            {
                g_data_in = p_data_in;

                // p_data_in must be an object[]. Any other type ends in the generic catch and is
                // raised as a COMException.
                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;
                int res = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;

                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // A communication failure or timeout does not throw. It returns 1 with the error
                // text, and p_data_out is set to the integer 0.
                p_data_out = 0;
                p_txtError = comEx.Message;
                return 1;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta las llamadas genericas del sistema
        /// </summary>
        /// <param name="pDataIN">Parametros ingreso</param>
        /// <param name="pDataOUT">Parametros de retorno</param>
        /// <returns>1 o 0</returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_Construct;
            
            // DBNull input is sent as [""]. Any other value must be an object[], and because the
            // cast sits outside the try, a wrong type is not converted to a COMException.
            if (pDataIN is DBNull)
            {
                pDataIN_Construct= new object[1] { "" };
            }
            else
            {
                pDataIN_Construct = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUT_enum;
                int result = com.Generic(pDataIN_Construct, out pDataOUT_enum);
                pDataOUT = pDataOUT_enum;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                // Not retried. The caller receives the exception type name followed by the
                // inactivity text.
                throw new COMException(communicationEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex) 
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns>Fecha del servidor</returns>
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
            catch (CommunicationException communicationEx)
            {
                // Server date calls are never retried. A failure is reported as the type name, two
                // spaces, and then the message.
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualiza las salidas de los programas(Abre o cierra un programa)
        /// </summary>
        /// <param name="pStCodProg">Codigo del programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Not retried, so a lost connection ends this call with a COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retorna un arreglo con la informacion necesaria para acceder a un programa
        /// </summary>
        /// <param name="pArrPrograma">Arreglo con la informacion del programa</param>
        /// <param name="pStParams">Parametros del programa(en caso de que exista)</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Codigo de usuario</param>
        /// <param name="pDataOUT">Arreglo de string con la informacion necesaria para acceder a un programa</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]. A wrong type surfaces through the generic
                // catch.
                object[] pArrPrograma_enum = (object[])pArrPrograma;
                object[] pDataOUT_enum;

                com.BuscarPathProgramaArreglo(pArrPrograma_enum, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_enum);

                pDataOUT = pDataOUT_enum;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Genera la reserva y cierra el periodo proyectado
        /// </summary>
        /// <param name="pDataIN">Arreglo con loss datos necesarios para la reserva y el cierre del periodo proyectado</param>
        /// <returns>1 o 0</returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. A wrong type surfaces through the generic catch.
                object[] pDataIN_Enum = (object[])pDataIN;
                return com.GenerarRMT(pDataIN_Enum);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Asigna la empresa a un programa de un usuario
        /// </summary>
        /// <param name="pDataIN">Arreglo con la informacion respectiva</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. A wrong type surfaces through the generic catch.
                object[] pDataIN_Enum = (object[])pDataIN;
                com.AsignaEmpresa(pDataIN_Enum);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta un query en el WCF
        /// </summary>
        /// <param name="pDataIN">Consulta que se ejecutara</param>
        /// <param name="pDataOUT">Arreglo de strings con los datos de retorno(Si es que se ejecuta un SELECT) </param>
        /// <param name="pStError">Error si es que hay</param>
        /// <returns>1 o 0</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Unlike the other calls in this region, a communication failure here reconnects, logs
            // in again and runs the statement a second time. The input array is re-cast before the
            // retry. A timeout is not retried, as the statement may have run.
            try
            {
                object[] pDataIN_Enum = (object[])pDataIN;
                object[] pDataOUT_enum;

                int res = com.EjecutarSQL(pDataIN_Enum, out pDataOUT_enum, out pStError);

                pDataOUT = pDataOUT_enum;

                return res;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the first attempt reached the server before failing, the statement may run
                // twice.
                InicializaServer();
                object[] pDataIN_Enum = (object[])pDataIN;
                object[] pDataOUT_enum;

                int res = com.EjecutarSQL(pDataIN_Enum, out pDataOUT_enum, out pStError);

                pDataOUT = pDataOUT_enum;

                return res;
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion 	

        #region IDisposable Members
        /// <summary>
        /// A faulted channel is aborted, because WCF's Close on a faulted channel throws. Any other
        /// state is closed normally, and aborted when Close fails, as on a channel whose session was
        /// lost.
        /// </summary>
        public void Dispose()
            {
                if (com != null) {
                    if (((IClientChannel)com).State == CommunicationState.Faulted) {
                        ((IClientChannel)com).Abort();
                    } else {
                        try { ((IClientChannel)com).Close(); }
                        catch (CommunicationException) { ((IClientChannel)com).Abort(); }
                    }
                }
            }
        #endregion

    }
}
