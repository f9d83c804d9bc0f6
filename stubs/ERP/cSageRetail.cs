// Stand-in for the cSageRetail adapter of Sage Retail, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSageRetail
{
    public class cSageRetail : cERPStandIn
    {
        public static bool pDocStock(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SageRetail", "pDocStock", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocumento(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtLots, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SageRetail", "pDocumento", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, DataTable dtBankDocTypes, DataRow drSalesman, string sCoin, ref string sMsg)
        {
            return pRecord("SageRetail", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SageRetail", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SageRetail", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }
    }
}
