// Stand-in for the cPrimavera adapter of Primavera v9, a host program that can't be had here (see cERPStandIn and README.md).
using System.Data;
using SQLiteUtils;
using MSSERP;

namespace MSSPrimavera9
{
    public class cPrimavera : cERPStandIn
    {
        public static bool pDocStock(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pDocStock", drDoc, aLines, dtLots, null, ref sMsg);
        }

        public static bool pDocVendas(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pDocVendas", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pDocCompras(DataRow drDoc, DataRow[] aLines, DataTable dtLots, DataTable dtGrids, DataRow[] aPayments, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pDocCompras", drDoc, aLines, dtLots, aPayments, ref sMsg);
        }

        public static bool pRecibo(DataRow drDoc, DataRow[] aLines, DataRow[] aPayments, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pRecibo", drDoc, aLines, null, aPayments, ref sMsg);
        }

        public static bool pVisitas(DataRow drVisit, DataTable dtVisits, DataRow drSalesman, DataTable dtMarkupLines, DataTable dtReasons, int iTerminal, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pVisitas", drVisit, null, null, null, ref sMsg);
        }

        public static bool pAgenda(DataRow drSchedule, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pAgenda", drSchedule, null, null, null, ref sMsg);
        }

        public static bool pServicos(DataRow drService, DataRow[] aEquipment, DataRow[] aInterventions, DataTable dtMaterials, DataTable dtMaterialLots, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, int iTerminal, ref string sMsg)
        {
            return pRecord("Primavera", "pServicos", drService, aInterventions, dtMaterialLots, null, ref sMsg);
        }

        public static bool pCliente(DataRow drClient, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pCliente", drClient, null, null, null, ref sMsg);
        }

        public static bool pFornecedor(DataRow drSupplier, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pFornecedor", drSupplier, null, null, null, ref sMsg);
        }

        public static bool pLocaisEntrega(DataRow drPlace, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pLocaisEntrega", drPlace, null, null, null, ref sMsg);
        }

        public static bool pContactos(DataRow drContact, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pContactos", drContact, null, null, null, ref sMsg);
        }

        public static bool pDocDespesa(DataRow drExpense, DataRow drSalesman, cSQLiteDatabase dbDriver, string sVersion, ref string sMsg)
        {
            return pRecord("Primavera", "pDocDespesa", drExpense, null, null, null, ref sMsg);
        }
    }
}
