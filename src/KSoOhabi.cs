/*
 * Connects COM clients to a remote WCF service: each IAppServer and IDataBridge call is forwarded
 * to the IKSoOhabiWCF channel held in com. Arguments are turned into object[] on the way, and any
 * exception comes back as a COMException. Set_Appserver must run before any other call, because it
 * builds that channel. ProgramLogin then saves its input so that InicializaServer can rebuild the
 * channel and replay the login. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL do this after a
 * CommunicationException, then retry the call once. Dispose releases the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KSoOhabiBD.ServiceReference;
namespace KSoOhabiBD {
    /// <summary>
    /// Implementación de la Interface IDataBridge
    /// </summary>
    // Esta clase recibe las llamadas de Kactus y las redirige al servidor SD, no contiene logica de BD

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("79D8781A-21AE-4021-8D13-0EF80767A56D")]
    [ProgId("KSoOhabiBD.KSoOhabi")]
    #region dataaware: ESTRUCTURAS DE OBLIGACION
    // se implementa la interface IAppServer dentro de este objeto
    public class KSoOhabi : IDataBridge, IAppServer, IDisposable {
        /// <summary>
        /// Inactivity text used in place of the exception's own message for timeouts and, in
        /// several methods, for lost connections. It is appended to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service, replaced by Set_Appserver. It is null until Set_Appserver runs,
        /// so any earlier call fails with a NullReferenceException, which is then wrapped in a
        /// COMException by the catch-all.
        /// </summary>
        private IKSoOhabiWCF com;
        /// <summary>
        /// Last login input passed to ProgramLogin, kept so InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output and error text from the replayed login. Only g_Txterror is read, to build the
        /// exception when the replay returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        #endregion KSoOhabi (MIDAS)

        #region dataaware: CODIGO DE INICIALIZACION POR SERVICIO DISCOVERY DINAMICO (NUEVO TODAS LAS CLASES SD, NO SALVO ESTA)
        /// <summary>
        /// The two values last passed to Set_Appserver, reused to build the channel again after a
        /// lost connection.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Rebuilds the channel from the stored values, then logs in again with the stored input.
        /// If ProgramLogin has not run yet, g_data_in is null and that null is what gets replayed.
        /// Only a result of 1 throws here. A replay that itself loses the connection returns 0 from
        /// ProgramLogin, so the caller's retry runs anyway and fails on the channel.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_valueA, g_valueB);

            // si el servidor soporta instancia de sesion se debe volver a llamar al ProgramLogin
            // para recrear la session anterior con la misma conexion y los mismos datos de logeo del cliente
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        // SEGURIDAD: PLANTILLA CREADA PARA CONSUMIR SERVICIOS POR 
        // SERVICIO DISCOVERY DINAMICO (NUEVO TODAS LAS CLASES SD, NO SALVO ESTA)

        public void Set_Appserver(string valueA, string valueB) 
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The channel comes from a ServiceWrapper built with the two values. Only its Channel
            // property is kept.
            ServiceWrapper<IKSoOhabiWCF> _service = new ServiceWrapper<IKSoOhabiWCF>(valueA, valueB);
            // The channel this one replaces is released first.
            if (com != null) ((IClientChannel)com).Abort();
            com = _service.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }

        /// <summary>
        /// A faulted WCF channel is aborted rather than closed, because Close on a faulted channel
        /// throws. The com field is not cleared afterwards.
        /// </summary>
        public void Dispose() {
            if (com != null) {
                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                } else {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion

        #region dataaware: IAPPSERVER (SIEMPRE, CONCEPTO DE ESTRUCTURA PARA OBLIGACION DE EXPRESION)

        /// <summary>
        /// Graba información en la Base de Datos: INSERT - UPDATE -- DELETE
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) 
        {
            object objret;
            try {
                // A lost connection gets one reconnect and one retry. An exception from the retry
                // is not wrapped by this method. A timeout is not retried, as the server may
                // already have applied the delta.
                objret = 
                    com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which reaches the COM client as a
                // Null variant instead of an empty reference.
                if (objret == null) return DBNull.Value;
                return objret;
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                objret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objret == null) return DBNull.Value;
                return objret;
            } catch (TimeoutException ex) {
                // The type name and Message are joined with no separator, for example
                // "System.TimeoutException" followed directly by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Ejecuta SELECT
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            // Normalises the inputs for the service. A null CommandText becomes "". A DBNull or
            // any non-array Params is wrapped as a one-element array: DBNull gives { "" }, and 5
            // gives { 5 }.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] newParams;
            if ((Params is object[]) && (!(Params is DBNull))) {
                newParams = (object[])Params;
            } else {
                newParams = new object[1] { Params };
            }
            object objret;
            try {
                objret =
                    com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                // The caller's ref Params is set to "" after the call, so values the service
                // writes back into newParams are not returned to the caller.
                Params = "";
                return objret;
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                objret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                Params = "";
                return objret;
            } catch (TimeoutException) {
                InicializaServer();
                objret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                Params = "";
                return objret;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }


        /// <summary>
        /// Va a buscar los datos para packages y diccionario
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) {
            object[] pdataIN;
            // Data must be an object[] or DBNull. DBNull becomes { "" }. Any other type throws
            // InvalidCastException before the try, so it is not wrapped in a COMException. A null
            // Data is not DBNull, so it is passed through as a null array.
            if (!(Data is DBNull)) { pdataIN = (object[])Data; } else { pdataIN = new object[1] { "" }; }
            try {
                return com.AS_DataRequest(ProviderName, pdataIN);
            } 
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pdataIN);
            } catch (System.TimeoutException ex) {
                // Unlike AS_GetRecords, a timeout here is not retried. The client gets the
                // inactivity message instead.
                throw new COMException(ex.GetType().FullName + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }
        #endregion

        #region dataaware: ESTRUCTURA PARA OBLIGACION DE EXPRESION SQL

        /// <summary>
        /// Same pattern as the methods above: a server fault passes on its message, and a lost
        /// connection gets one reconnect and retry. A timeout or any other error becomes a
        /// COMException with the type name prefixed.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Se utiliza para obtener los parámetros que se deben enviar para generar el sentencia SQL
        /// </summary>
        /// <returns>Array de parámetros que requiere el instrucción SQL</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            // Follows the same reconnect-once rule. OwnerData is passed by ref to the channel, so
            // the service's value for it flows back to the caller.
            try {
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Row is forwarded as given, not converted to an array. The retry after reconnecting
        /// reuses the same Row and RequestType.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                // No reconnect here. A lost connection becomes a COMException carrying only the
                // exception's own message.
                com.AS_Execute(ProviderName, CommandText, ref  Params, ref  OwnerData);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException e) {
                throw new COMException(e.Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }
        #endregion

       #region IDataBridge Members

       /// <summary>
       /// pDataIN[0] = LOGIN
       /// pDataIN[1] = PASSWORD
       /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) 
        {
            try {
                // The input is saved before the cast, so even input that fails the cast becomes
                // what InicializaServer replays later.
                g_data_in = p_data_in;
                object[] pdataIN = (object[]) p_data_in;
                object[] pdataOUT;
                
                // The service's return code is passed straight through. InicializaServer treats 1
                // as a failed login.
                int rpta =  com.ProgramLogin(pdataIN, out pdataOUT, out p_txtError);
                p_data_out = pdataOUT;
                return rpta;
           }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException e) {
                // A lost connection or a timeout is reported as a return value, not an exception:
                // result 0, p_data_out set to a boxed 0, and the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
          } catch (TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } catch (System.Exception ex) {
                // An InvalidCastException from input that is not an object[] ends up here, as a
                // COMException with the message only.
                throw new COMException(ex.Message);
            }
            #endregion
        }
        #endregion


        #region NUEVOS METODOS VIRTUALES (SERVICIOS APLICACION)
        /// <summary>
        /// DBNull input becomes { "" }. Any other non-array input throws InvalidCastException
        /// before the try, so it is not wrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT) {
            object[] newParams;
            if (pDataIN is DBNull){
                newParams = new object[1] { "" };
            }else{
                newParams = (object[])pDataIN;
            } 
            try {
                object[] pdataOUT;
                int rpta = com.Generic(newParams, out pdataOUT);
                pDataOUT = pdataOUT;
                return rpta;
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException e) {
                // No reconnect for Generic. A lost connection is reported with the inactivity
                // text, the same as a timeout.
                throw new COMException(e.GetType().FullName + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Solicita la fecha del Servidor
        /// </summary>
        public DateTime BuscarFechaServidor() {
            try {
                // The service's DateTime is returned as is.
                return com.BuscarFechaServidor();
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                // From here on the messages put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName +"  "+ Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            #endregion
        }

        public void ActualizarSalidas(string pStCodProg) {
            try {
                // This call has no reconnect or retry. All four failure kinds become a
                // COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            #endregion
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                // The cast is inside the try, so input that is not an object[] comes back as a
                // wrapped COMException instead of a raw InvalidCastException.
                object[] pdataIN = (object[])pArrPrograma;
                object[] oDataOUT;
                com.BuscarPathProgramaArreglo(pdataIN, pStParams, pStTipUsua, pStCodUsua, out oDataOUT);
                pDataOUT = oDataOUT;
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            #endregion
        }

        public int GenerarRMT(object pDataIN) {
            try {
                object[] pdataIN = (object[])pDataIN; 
                // Input must be an object[]. The service's int result is returned unchanged.
                return com.GenerarRMT(pdataIN);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }              
            #endregion
        }

        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] pdataIN = (object[])pDataIN;
                // Same rules as GenerarRMT, with no result returned.
                com.AsignaEmpresa(pdataIN);
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects once on a lost connection and then retries with
        /// the same input. A timeout is not retried, as the server may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                object[] pdataIN = (object[])pDataIN;
                object[] oDataOUT;
                int nResul = com.EjecutarSQL(pdataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;
                return nResul;
            }
            #region MANEJO DE EXCEPCIONES
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                // The input is cast again for the retry, because the first cast's variable is
                // local to the try block. The retry's exceptions are not wrapped.
                InicializaServer();
                object[] pdataIN = (object[])pDataIN;
                object[] pdataOUT;
                int rpta = com.EjecutarSQL(pdataIN, out pdataOUT, out pStError);
                pDataOUT = pdataOUT;
                return rpta;
            } catch (System.TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            #endregion
        }

        #endregion

    }
}
