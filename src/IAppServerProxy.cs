using System;
using System.Runtime.InteropServices;
using Midas;

namespace AppServerClient
{
    /// <summary>
    /// COM interface for the non-provider calls. Member order sets the COM slot layout, so
    /// reordering members breaks compiled clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("5283CAB0-823F-4C3D-8AA7-C3B0354B56A4")]
    public interface IAppServerProxy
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
}
