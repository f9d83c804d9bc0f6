// Stand-in for the cSage50c adapter of Sage 50c, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSage50c
{
    public class cSage50c : cERPStandIn
    {
        public static bool pDocStock(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Sage50c", "pDocStock", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocumento(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtLots, DataRow drSalesman, DataTable dtHeaderExtras, DataTable dtLineExtras, string sVersion, ref string sMsg)
        {
            return pRecord("Sage50c", "pDocumento", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, DataTable dtBankDocTypes, DataRow drSalesman, string sCoin, string sVersion, ref string sMsg)
        {
            return pRecord("Sage50c", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Sage50c", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Sage50c", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }
    }
}
