/*
 * Declares, under a fixed GUID and visible to COM, the calls KNmRrcsw offers beside IAppServer.
 * Arguments travel as object so COM variants fit, and KNmRrcsw casts them to object[] before it
 * forwards them to the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRrcswBD
{
    [Guid("362D24F4-85F4-4417-A422-628BBA595A70")]
    [ComVisible(true)]   
    public interface IAppServerProxy
    {
        void Set_Appserver(string server, string port);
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
