// Stand-in for the cXD adapter of XD, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using SQLiteUtils;
using MSSERP;

namespace MSSXD
{
    public class cXD : cERPStandIn
    {
        public static bool pDocumento(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataRow[] aPayments, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("XD", "pDocumento", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("XD", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("XD", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pLocaisEntrega(DataRow drPlace, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("XD", "pLocaisEntrega", drPlace, null, null, null, ref sMsg);
        }

        public static bool pContactos(DataRow drContact, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("XD", "pContactos", drContact, null, null, null, ref sMsg);
        }
    }
}
