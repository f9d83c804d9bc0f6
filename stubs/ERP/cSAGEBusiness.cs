// Stand-in for the cSAGEBusiness adapter of Sage Business One, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSageBusiness
{
    public class cSAGEBusiness : cERPStandIn
    {
        public static bool pDocumento(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataTable dtBankDocTypes, DataRow drSalesman, string sCategory, ref string sMsg)
        {
            return pRecord("SAGEBusiness", "pDocumento", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, DataTable dtBankDocTypes, DataRow drSalesman, string sCurrency, ref string sMsg)
        {
            return pRecord("SAGEBusiness", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SAGEBusiness", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("SAGEBusiness", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }
    }
}
