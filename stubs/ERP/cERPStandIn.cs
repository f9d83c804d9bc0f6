// Stand-in: what the ERP adapter stand-ins share. The ERPs are host programs that can't be had here; each stand-in
// checks its API folder (parameter CFGPathAPI), records what it is given in that folder's ERPJournal.txt and
// answers as its caller expects.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using MSSDatabase;
using MSSDUtils;

namespace MSSERP
{
    public class cERPStandIn
    {
        private static string sJournal
        {
            get { return Path.Combine(cDatabase.pGetParValue("CFGPathAPI"), "ERPJournal.txt"); }
        }

        // A API do ERP "arranca" quando a sua pasta existe.
        public static bool pInitAPI(ref string sMsg)
        {
            return pInit("ERP", ref sMsg);
        }

        public static void pDisposeAPI()
        {
            string sMsg = "";
            pWrite("pDisposeAPI", ref sMsg);
        }

        protected static bool pInit(string sAdapter, ref string sMsg)
        {
            if (!Directory.Exists(cDatabase.pGetParValue("CFGPathAPI")))
            {
                sMsg = "Pasta da API do ERP não encontrada: " + cDatabase.pGetParValue("CFGPathAPI");
                return false;
            }
            return pWrite(sAdapter + ".pInitAPI", ref sMsg);
        }

        // Regista o método, a tabela e a chave do registo e quantas linhas, lotes e pagamentos o acompanham.
        protected static bool pRecord(string sAdapter, string sMethod, DataRow drRecord, object oLines, object oLots, object oPayments, ref string sMsg)
        {
            return pWrite(sAdapter + "." + sMethod + " " + drRecord.Table.TableName + " " + pKey(drRecord)
                + " linhas=" + pCount(oLines, drRecord) + " lotes=" + pCount(oLots, drRecord) + " pagamentos=" + pCount(oPayments, drRecord), ref sMsg);
        }

        private static bool pWrite(string sLine, ref string sMsg)
        {
            try
            {
                File.AppendAllText(sJournal, DateTime.Now.ToString("yyyyMMdd HHmmss", CultureInfo.InvariantCulture) + " " + sLine + Environment.NewLine);
                return true;
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                return false;
            }
        }

        private static string pKey(DataRow drRecord)
        {
            DataColumn[] aKeys = drRecord.Table.PrimaryKey.Length > 0 ? drRecord.Table.PrimaryKey : new[] { drRecord.Table.Columns[0] };
            return string.Join("/", aKeys.Select(dc => drRecord[dc].ToString()).ToArray());
        }

        // Linhas dadas (DataRow[]), ou as linhas de uma tabela que têm a chave do registo (<T>EXR, <T>TPD, ...).
        private static int pCount(object oDetail, DataRow drRecord)
        {
            if (oDetail is DataRow[])
                return ((DataRow[])oDetail).Length;
            return pRowsOf(oDetail as DataTable, drRecord).Count();
        }

        private static IEnumerable<DataRow> pRowsOf(DataTable dtDetail, DataRow drRecord)
        {
            if (dtDetail == null)
                return new DataRow[0];
            string sTable = drRecord.Table.TableName;
            DataColumn[] aKeys = drRecord.Table.PrimaryKey.Where(dc => dtDetail.Columns.Contains(dtDetail.TableName + dc.ColumnName.Substring(sTable.Length))).ToArray();
            return dtDetail.Rows.Cast<DataRow>().Where(dr => aKeys.All(dc => dr[dtDetail.TableName + dc.ColumnName.Substring(sTable.Length)].ToString() == drRecord[dc].ToString()));
        }

        // As instruções INSERT, separadas por sMSSSEP, que gravam o registo e os seus detalhes nas tabelas MS do ERP
        // (MSSStandard.sql), com o vendedor e <T>SYNCR = 'N'.
        protected static string pInsertCommands(DataRow drRecord, DataRow drSalesman, params object[] aDetails)
        {
            List<DataRow> aRows = new List<DataRow> { drRecord };
            foreach (object oDetail in aDetails)
                aRows.AddRange(oDetail is DataRow[] ? (DataRow[])oDetail : pRowsOf(oDetail as DataTable, drRecord));
            string sSalesman = drSalesman != null && drSalesman.Table.Columns.Contains("VNDCOD") ? drSalesman["VNDCOD"].ToString() : "";
            return string.Join(cStrings.sMSSSEP.ToString(), aRows.Select(dr => pInsert(dr, sSalesman)).ToArray());
        }

        private static string pInsert(DataRow dr, string sSalesman)
        {
            string sTable = dr.Table.TableName;
            DataColumn[] aColumns = dr.Table.Columns.Cast<DataColumn>()
                .Where(dc => dc.ColumnName.StartsWith(sTable) && !new[] { "ST1", "ST2", "ST3" }.Contains(dc.ColumnName.Substring(sTable.Length))).ToArray();
            IEnumerable<string> aValues = aColumns.Select(dc => dr[dc] is decimal ? ((decimal)dr[dc]).ToString(CultureInfo.InvariantCulture)
                : cStrings.sysQuotedStr(dr[dc].ToString().Replace("'", "''")));
            return "INSERT INTO MS" + sTable + " (" + string.Join(", ", aColumns.Select(dc => dc.ColumnName).ToArray()) + ", " + sTable + "VND, " + sTable + "SYNCR) VALUES ("
                + string.Join(", ", aValues.ToArray()) + ", " + cStrings.sysQuotedStr(sSalesman.Replace("'", "''")) + ", 'N')";
        }
    }
}
