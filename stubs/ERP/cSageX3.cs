// Stand-in for the cSageX3 adapter of Sage X3, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using MSSERP;

namespace MSSSageX3
{
    public class cSageX3 : cERPStandIn
    {
        public static string pDocumento(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drDoc, drSalesman, aLines, dtLots, aPayments);
        }

        public static string pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drDoc, drSalesman, aLines, aPayments);
        }

        public static string pCliente(DataRow drClient, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drClient, drSalesman);
        }

        public static string pMSDIA(DataRow drDay, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drDay, drSalesman);
        }

        public static string pMSVisitas(DataRow drVisit, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drVisit, drSalesman);
        }

        public static string pMSRELVisitas(DataRow drVisit, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drVisit, drSalesman);
        }

        public static string pMSAgenda(DataRow drSchedule, DataRow drSalesman, ref string sMsg)
        {
            return pInsertCommands(drSchedule, drSalesman);
        }
    }
}
