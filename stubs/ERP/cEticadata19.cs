// Stand-in for the cEticadata19 adapter of Eticadata 19, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using SQLiteUtils;
using MSSERP;

namespace MSSEticadata19
{
    public class cEticadata19 : cERPStandIn
    {
        public static bool pInitAPI(string sSection, ref string sMsg)
        {
            return pInit("Eticadata19", ref sMsg);
        }

        public static bool pDocStock(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDocStock", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocEncomenda(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDocEncomenda", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocVenda(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDocVenda", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataTable dtVAT, DataRow drSalesman, string sCurrency, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pDocEncomendaFornecedor(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDocEncomendaFornecedor", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocCompra(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDocCompra", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pServicos(DataRow drService, DataRow[] aEquipment, DataRow[] aInterventions, DataTable dtMaterials, DataTable dtMaterialLots, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, int iTerminal, ref string sMsg)
        {
            return pRecord("Eticadata19", "pServicos", drService, aInterventions, dtMaterialLots, null, ref sMsg);
        }

        public static bool pServicosOficinas(DataRow drService, DataRow[] aEquipment, DataRow[] aInterventions, DataTable dtMaterials, DataTable dtMaterialLots, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, int iTerminal, ref string sMsg)
        {
            return pRecord("Eticadata19", "pServicosOficinas", drService, aInterventions, dtMaterialLots, null, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }

        public static bool pLocaisEntrega(DataRow drPlace, DataRow drSalesman, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pLocaisEntrega", drPlace, null, null, null, ref sMsg);
        }

        public static bool pContactos(DataRow drContact, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pContactos", drContact, null, null, null, ref sMsg);
        }

        public static bool pDespesa(DataRow drExpense, DataRow drSalesman, string sCurrency, string sVersion, ref string sMsg)
        {
            return pRecord("Eticadata19", "pDespesa", drExpense, null, null, null, ref sMsg);
        }
    }
}
