// Stand-in for the cSendys adapter of Sendys, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSendys
{
    public class cSendys : cERPStandIn
    {
        public static bool pDocEncomendas(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Sendys", "pDocEncomendas", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocVendas(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Sendys", "pDocVendas", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Sendys", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, ref string sMsg)
        {
            return pRecord("Sendys", "pCliente", drClient, null, null, null, ref sMsg);
        }
    }
}
