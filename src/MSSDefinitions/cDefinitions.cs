using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MSSDUtils;
using SQLiteUtils;

namespace MSSDefinitions
{
    /// <summary>
    /// Definições de campos das tabelas MS (base de dados de definições: MSVERSIONS, MSTABLES, MSFIELDS).
    /// dtFieldsDefs: FDVersion, FDTableID, FDIdx, FDField (coluna 3), FDKey ('S' na chave), FDLen, FDType (coluna 6:
    /// NUM, DAT yyyyMMdd, HOR HHmmss, TXT).
    /// </summary>
    public static class cDefinitions
    {
        public static DataTable dtMSSVersions = new DataTable();
        public static DataTable dtFieldsDefs = new DataTable();
        private static DataTable dtVersionTables = new DataTable();

        public static void pLoadMSSVersions(cSQLiteDatabase dbDefinitions)
        {
            DataTable dt = null;
            if (!dbDefinitions.ExecuteQuery("SELECT VSVersion, VSDesc FROM MSVERSIONS", ref dt))
                throw new Exception(dbDefinitions.GetErrorMsg());
            dtMSSVersions = dt;
        }

        public static void pLoadVersionTables(cSQLiteDatabase dbDefinitions, DataRow drVersion)
        {
            DataTable dt = null;
            if (!dbDefinitions.ExecuteQuery("SELECT * FROM MSTABLES WHERE TBVersion = " + cStrings.sysQuotedStr(drVersion["VSVersion"].ToString()), ref dt))
                throw new Exception(dbDefinitions.GetErrorMsg());
            dtVersionTables = dt;
        }

        public static void pLoadFieldsDefs(cSQLiteDatabase dbDefinitions, DataRow drVersion)
        {
            DataTable dt = null;
            if (!dbDefinitions.ExecuteQuery("SELECT FDVersion, FDTableID, FDIdx, FDField, FDKey, FDLen, FDType FROM MSFIELDS WHERE FDVersion = "
                + cStrings.sysQuotedStr(drVersion["VSVersion"].ToString()) + " ORDER BY FDTableID, FDIdx", ref dt))
                throw new Exception(dbDefinitions.GetErrorMsg());
            dtFieldsDefs = dt;
        }

        // Tabela com uma coluna por campo (NUM como Decimal, os outros como texto) e a chave primária dos campos da chave.
        // O idioma e bStatusFields (o programa passa sempre false) não alteram a estrutura.
        public static DataTable pCreateTableStructure(DataView dvFields, string sTable, string sLanguage, bool bStatusFields)
        {
            DataTable dt = new DataTable(sTable);
            List<DataColumn> aKeys = new List<DataColumn>();
            foreach (DataRowView drField in dvFields)
            {
                DataColumn dc = dt.Columns.Add(drField["FDField"].ToString(), drField["FDType"].ToString() == "NUM" ? typeof(decimal) : typeof(string));
                if (drField["FDKey"].ToString() == "S")
                    aKeys.Add(dc);
            }
            dt.PrimaryKey = aKeys.ToArray();
            return dt;
        }

        private static DataRow[] pGetTableFields(string sTable)
        {
            return dtFieldsDefs.Select("FDTableID = " + cStrings.sysQuotedStr(sTable), "FDIdx");
        }

        // "CAMPO1,CAMPO2,..." pela ordem das definições.
        public static string pGetTableFieldsListQuery(string sTable)
        {
            return string.Join(",", pGetTableFields(sTable).Select(dr => dr["FDField"].ToString()).ToArray());
        }

        public static void pGetTableFieldsList(string sTable, ref List<string> aFields, ref List<string> aFieldsTypes)
        {
            DataRow[] aDefs = pGetTableFields(sTable);
            aFields = aDefs.Select(dr => dr["FDField"].ToString()).ToList();
            aFieldsTypes = aDefs.Select(dr => dr["FDType"].ToString()).ToList();
        }

        // A definição do campo, ou null.
        public static DataRow pGetFieldDef(string sField)
        {
            DataRow[] aDefs = dtFieldsDefs.Select("FDField = " + cStrings.sysQuotedStr(sField));
            return aDefs.Length > 0 ? aDefs[0] : null;
        }

        // Descrição da tabela no idioma iLanguage (1 a 4); o código da tabela quando não há descrição.
        public static string pGetTableDesc(string sTable, int iLanguage)
        {
            DataRow[] aTables = dtVersionTables.Select("TBTableID = " + cStrings.sysQuotedStr(sTable));
            string sColumn = "TBDesc" + iLanguage.ToString();
            if (aTables.Length == 0 || !dtVersionTables.Columns.Contains(sColumn) || aTables[0][sColumn].ToString() == "")
                return sTable;
            return aTables[0][sColumn].ToString();
        }

        private static int pKeyCount(DataView dvFields)
        {
            return dvFields.Cast<DataRowView>().Count(dr => dr["FDKey"].ToString() == "S");
        }

        private static string pInsert(string sTableName, IEnumerable<string> aColumns)
        {
            return "INSERT INTO " + sTableName + "(" + string.Join(",", aColumns.ToArray()) + ") VALUES({0})";
        }

        // INSERT com {0} no lugar da lista de valores, para as tabelas MS do ERP, da base standard ou do backoffice.
        // Colunas: os campos das definições e depois
        //   no ERP e na standard: <T>VND (vendedor), <T>SYNCR (sincronizado) e, com bIncludeTerm, <T>TIPO e <T>TERM;
        //   no backoffice (bBackOffice): <T>SYNCR e <T>TERM.
        // bQuotedNames põe os nomes entre aspas; sTablePrefix e sTableSuffix envolvem o nome da tabela.
        // iKeyFields devolve o número de campos da chave (os primeiros).
        public static string Construct_INSERT_SQL(DataView dvFields, string sTable, out int iKeyFields, bool bIncludeTerm, bool bBackOffice, bool bQuotedNames, string sTablePrefix, string sTableSuffix)
        {
            iKeyFields = pKeyCount(dvFields);
            List<string> aColumns = dvFields.Cast<DataRowView>().Select(dr => dr["FDField"].ToString()).ToList();
            if (!bBackOffice)
                aColumns.Add(sTable + "VND");
            aColumns.Add(sTable + "SYNCR");
            if (bBackOffice || bIncludeTerm)
            {
                if (!bBackOffice)
                    aColumns.Add(sTable + "TIPO");
                aColumns.Add(sTable + "TERM");
            }
            Func<string, string> fName = s => bQuotedNames ? "\"" + s + "\"" : s;
            return pInsert(sTablePrefix + fName("MS" + sTable) + sTableSuffix, aColumns.Select(fName));
        }

        // INSERT com {0} para uma base de dados do terminal: os campos e, com bStatus, <T>ST1.
        public static string Construct_INSERT_SQL(DataView dvFields, string sTable, ref int iKeyFields, bool bStatus)
        {
            iKeyFields = pKeyCount(dvFields);
            List<string> aColumns = dvFields.Cast<DataRowView>().Select(dr => dr["FDField"].ToString()).ToList();
            if (bStatus)
                aColumns.Add(sTable + "ST1");
            return pInsert("MS" + sTable, aColumns);
        }

        // INSERT completo com os valores de dr: NUM sem aspas, o resto entre plicas.
        // Com bStatus acrescenta <T>ST1 = 'N' (o programa não pede o terminal: iTerminal e bIncludeTerm não contam).
        public static string Construct_INSERT_SQL(DataRow dr, List<string> aFields, List<string> aFieldsTypes, string sTable, bool bStatus, int iTerminal, bool bIncludeTerm)
        {
            List<string> aColumns = new List<string>(aFields);
            List<string> aValues = new List<string>();
            for (int i = 0; i < aFields.Count; i++)
            {
                object oValue = dr[aFields[i]];
                if (aFieldsTypes[i] == "NUM")
                    aValues.Add(oValue == DBNull.Value ? "0" : Convert.ToDecimal(oValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                else
                    aValues.Add(cStrings.sysQuotedStr(oValue.ToString().Replace("'", "''")));
            }
            if (bStatus)
            {
                aColumns.Add(sTable + "ST1");
                aValues.Add("'N'");
            }
            return string.Format(pInsert("MS" + sTable, aColumns), string.Join(", ", aValues.ToArray()));
        }

        // SELECT dos campos da tabela MS<sTable>; bQualified junta o nome da tabela a cada campo (para as junções).
        public static string Construct_SELECT_SQL(List<string> aFields, string sTable, bool bQualified)
        {
            return "SELECT " + string.Join(", ", aFields.Select(s => bQualified ? "MS" + sTable + "." + s : s).ToArray()) + " FROM MS" + sTable;
        }
    }
}
