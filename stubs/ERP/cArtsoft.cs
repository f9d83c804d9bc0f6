// Stand-in for the cArtsoft adapter of Artsoft, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using System.Data.Odbc;
using MSSERP;

namespace MSSArtsoft
{
    public class cArtsoft : cERPStandIn
    {
        public static bool pInitAPI(ref long lErr, ref string sMsg)
        {
            if (pInit("Artsoft", ref sMsg))
                return true;
            lErr = -1;
            return false;
        }

        public static bool pDocASCII(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, OdbcConnection odbcERP, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Artsoft", "pDocASCII", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, OdbcConnection odbcERP, string sCurrency, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Artsoft", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pDocInsertDocum(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, OdbcConnection odbcERP, DataRow drSalesman, string sPath, ref int iErrorCode, ref string sMsg)
        {
            return pRecord("Artsoft", "pDocInsertDocum", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, OdbcConnection odbcERP, ref string sMsg)
        {
            return pRecord("Artsoft", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Artsoft", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }
    }
}
