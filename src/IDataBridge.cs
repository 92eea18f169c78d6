using System;
using System.Runtime.InteropServices;
using Midas;
namespace KSoOhabiBD {
    /// <summary>
    /// IDataBridge ofrece otras estructuras.
    /// MIDAS posee las estructuras basicas de un AppServer
    /// Todos stos metodos completan la estructura AppServer segun sea necesario
    /// </summary>
    [ComVisible(true), GuidAttribute("02F27BF2-D1FE-46FE-A01E-6266E98D85A2")]

    public interface IDataBridge {
        /// <summary>
        /// This must be called first. It opens the service channel that every other member uses,
        /// and it also sets where reconnects go.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// A result of 1 is treated as a failed login when a session is replayed.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
