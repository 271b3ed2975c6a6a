/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmSapmc implements for
 * COM clients: choosing the server connection, logging in, and forwarding generic, date,
 * program-path, company and SQL requests to the remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmSapmcBD
{
    [Guid("03EBE373-A97E-4409-AD4A-102C845B9467")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {



        void Set_Appserver(string valueA, string valueB);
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
