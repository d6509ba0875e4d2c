/*
 * Declares the COM-visible contract, under a fixed interface GUID, for server setup, login,
 * generic requests, server date lookup, program path lookup and SQL execution; array arguments are
 * typed Object here and the implementation casts them to object[].
 */
using System;

namespace KNmAlnetoBD
{
    using System.Runtime.InteropServices;
    using Midas;

    [Guid("2E5318ED-62C1-40AF-8BFA-B1F64DB509AA")]
    [ComVisible(true)]
    public interface IKNmAlneto
    {
        void Set_Appserver( String valueA, String valueB);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas( string pStCodProg );

        void BuscarPathProgramaArreglo( Object pArrPrograma, string pStParams, string pStTipUsua, 
                                        string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError);
    }
}
