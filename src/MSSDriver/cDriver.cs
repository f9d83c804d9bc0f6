using System;
using System.Data;
using System.Globalization;
using MSSDatabase;
using MSSDUtils;
using LogStatus = MSSDatabase.cDatabase.LogStatus;
using LogTypes = MSSDatabase.cDatabase.LogTypes;

namespace MSSDriver
{
    /// <summary>
    /// Log da execução (base de dados do driver), parâmetros do backoffice, vendedores, tipos de documento e palavras-chave.
    /// </summary>
    public static class cDriver
    {
        // Sufixos dos ficheiros de idioma LanguageResources.<sufixo>.xaml, pelo código de idioma 1 a 4.
        public static readonly string[] aLanguagesPrefixes = { "pt-PT", "en-GB", "fr-FR", "es-ES" };

        private static DataTable dtSalesman = new DataTable();
        private static DataTable dtDocuments = new DataTable();

        #region Log

        // O tipo de log de cada estado: só se escreve quando está na máscara iLogType. Done/SUCCESS (Critical)
        // escreve-se com todas as máscaras que o programa usa; Info/eInfo são as linhas detalhadas.
        private static LogTypes pLogTypeOf(LogStatus eStatus)
        {
            switch (eStatus)
            {
                case LogStatus.Error: return LogTypes.Error;
                case LogStatus.eNew: return LogTypes.Warning;
                case LogStatus.Info: return LogTypes.Information;
                default: return LogTypes.Critical;
            }
        }

        private static string pNow(string sFormat)
        {
            return DateTime.Now.ToString(sFormat, CultureInfo.InvariantCulture);
        }

        // Uma linha do log da execução sLogStamp; iOrder agrupa as linhas (cDatabase.iLogOrder conta as escritas).
        public static void pAddLog(int iTerminal, string sLogStamp, string sMessage, string sObs, string sExtra, LogStatus eStatus, int iOrder, LogTypes eLogType, ref string sMsg,
            string sEXR = "", string sTPD = "", string sSER = "", int iNDC = 0, int iLine = 0)
        {
            sMsg = "";
            if ((eLogType & pLogTypeOf(eStatus)) == 0)
                return;
            if (!cDatabase.Drv_Connect(ref sMsg))
                return;
            string sSql = "INSERT INTO DRVLOG (LOGTER, LOGSTP, LOGORD, LOGDTA, LOGHOR, LOGMSG, LOGOBS, LOGEXT, LOGSTS, LOGEXR, LOGTPD, LOGSER, LOGNDC, LOGLIN) VALUES ("
                + iTerminal + ", " + pQuoted(sLogStamp) + ", " + iOrder + ", " + pQuoted(pNow("yyyyMMdd")) + ", " + pQuoted(pNow("HHmmss")) + ", "
                + pQuoted(sMessage) + ", " + pQuoted(sObs) + ", " + pQuoted(sExtra) + ", " + pQuoted(((int)eStatus).ToString()) + ", "
                + pQuoted(sEXR) + ", " + pQuoted(sTPD) + ", " + pQuoted(sSER) + ", " + iNDC + ", " + iLine + ")";
            if (!cDatabase.Drv_Database.ExecuteNonQuery(sSql))
            {
                sMsg = cDatabase.Drv_Database.GetErrorMsg();
                return;
            }
            cDatabase.iLogOrder++;
        }

        // Estado da execução (DRVRUN): o erro e as linhas do TRF que falharam; o erro fica também no log.
        public static void pSetLogStatus(string sLogStamp, LogStatus eStatus, string sError, string sTRFLines, ref string sMsg)
        {
            pAddLog(cDatabase.iSyncTerminal, sLogStamp, sError, "", sTRFLines, eStatus, cDatabase.iLogOrder, LogTypes.Error | LogTypes.Critical | LogTypes.Warning | LogTypes.Diagnostic | LogTypes.Information, ref sMsg);
            if (sMsg == "")
                pSetRun(sLogStamp, eStatus, sError, sTRFLines, ref sMsg);
        }

        // Marca a execução do vendedor com o estado (sem alterar o erro já registado).
        public static void pSetSalesmanLogStatus(string sLogStamp, LogStatus eStatus, ref string sMsg)
        {
            pSetRun(sLogStamp, eStatus, null, null, ref sMsg);
        }

        private static void pSetRun(string sLogStamp, LogStatus eStatus, string sError, string sTRFLines, ref string sMsg)
        {
            if (!cDatabase.Drv_Connect(ref sMsg))
                return;
            string sSql = "INSERT OR IGNORE INTO DRVRUN (RUNSTP, RUNTER, RUNUSR, RUNVND, RUNERR, RUNTRF) VALUES (" + pQuoted(sLogStamp) + ", " + cDatabase.iSyncTerminal + ", "
                + pQuoted(cDatabase.sUser) + ", " + pQuoted(cDatabase.sSalesMan) + ", '', '');"
                + "UPDATE DRVRUN SET RUNSTS = " + pQuoted(((int)eStatus).ToString())
                + (sError != null ? ", RUNERR = " + pQuoted(sError) + ", RUNTRF = " + pQuoted(sTRFLines) : "") + " WHERE RUNSTP = " + pQuoted(sLogStamp);
            sMsg = cDatabase.Drv_Database.ExecuteNonQuery(sSql) ? "" : cDatabase.Drv_Database.GetErrorMsg();
        }

        // Log de utilização do módulo vendor: uma linha por execução.
        public static void pAddVendLog(string sLogStamp, LogStatus eStatus, LogTypes eLogType, ref string sMsg)
        {
            if (!cDatabase.Drv_Connect(ref sMsg))
                return;
            string sSql = "INSERT INTO DRVVND (VNDSTP, VNDTER, VNDUSR, VNDVND, VNDDTA, VNDHOR, VNDSTS) VALUES (" + pQuoted(sLogStamp) + ", " + cDatabase.iSyncTerminal + ", "
                + pQuoted(cDatabase.sUser) + ", " + pQuoted(cDatabase.sSalesMan) + ", " + pQuoted(pNow("yyyyMMdd")) + ", " + pQuoted(pNow("HHmmss")) + ", " + pQuoted(((int)eStatus).ToString()) + ")";
            sMsg = cDatabase.Drv_Database.ExecuteNonQuery(sSql) ? "" : cDatabase.Drv_Database.GetErrorMsg();
        }

        private static string pQuoted(string sValue)
        {
            return cStrings.sysQuotedStr((sValue ?? "").Replace("'", "''"));
        }

        #endregion

        #region Backoffice

        // Os parâmetros do ToPC no backoffice: BOMSCFG, grupo 'ToPC'.
        public static void pLoadBOConfigs(ref string sMsg)
        {
            DataTable dt = cDatabase.BO_RunQryWithResult("SELECT CFGPAR, CFGVAL FROM BOMSCFG WHERE CFGGRP = 'ToPC'", out sMsg);
            if (dt == null)
                return;
            foreach (DataRow dr in dt.Rows)
                cDatabase.pSetParValue(dr["CFGPAR"].ToString(), dr["CFGVAL"].ToString());
        }

        // Utilizadores com o seu vendedor (MSUSR e MSVND).
        public static void pLoadSalesman(ref string sMsg)
        {
            DataTable dt = cDatabase.BO_RunQryWithResult("SELECT MSUSR.USRUSR, MSUSR.USRNOM, MSUSR.USRVND, MSUSR.USRTER, MSUSR.USRACL, MSVND.VNDCOD, MSVND.VNDNOM, MSVND.VNDEML, MSVND.VNDARM FROM MSUSR LEFT JOIN MSVND ON MSVND.VNDCOD = MSUSR.USRVND", out sMsg);
            if (dt != null)
                dtSalesman = dt;
        }

        private static DataRow pGetUser()
        {
            DataRow[] aUsers = dtSalesman.Select("USRUSR = " + cStrings.sysQuotedStr((cDatabase.sUser ?? "").Replace("'", "''")));
            return aUsers.Length > 0 ? aUsers[0] : null;
        }

        // O código do vendedor do utilizador atual; "" quando não tem vendedor (sMsg só para erros).
        public static string pGetCodeCurrentSalesmanBY(ref string sMsg)
        {
            sMsg = "";
            DataRow drUser = pGetUser();
            return drUser == null ? "" : drUser["USRVND"].ToString().Trim();
        }

        // A linha do vendedor do utilizador atual, se o utilizador pode usar este terminal (USRTER 0 = todos).
        public static DataRow pGetCurrentSalesmanByTerm(ref string sMsg)
        {
            sMsg = "";
            DataRow drUser = pGetUser();
            if (drUser == null || drUser["VNDCOD"] == DBNull.Value)
            {
                sMsg = "Vendedor não configurado para o user " + cDatabase.sUser + "!";
                return null;
            }
            int iTerminal = cConversions.sysStringToInt(drUser["USRTER"].ToString());
            if (iTerminal != 0 && iTerminal != cDatabase.iSyncTerminal)
            {
                sMsg = "O utilizador " + cDatabase.sUser + " não tem permissão para o terminal " + cDatabase.iSyncTerminal + "!";
                return null;
            }
            return drUser;
        }

        // Tipos de documento (MSDOC): código MSS, descrição e categoria (DOCCateg).
        public static void pLoadDocuments(ref string sMsg)
        {
            DataTable dt = cDatabase.BO_RunQryWithResult("SELECT DOCCode, DOCDesc, DOCCateg FROM MSDOC", out sMsg);
            if (dt != null)
                dtDocuments = dt;
        }

        // O tipo de documento do código MSS; null, com a mensagem, quando não está configurado.
        public static DataRow pGetDocumentByMSSCode(string sCode, out string sMsg)
        {
            sMsg = "";
            DataRow[] aDocs = dtDocuments.Select("DOCCode = " + cStrings.sysQuotedStr((sCode ?? "").Trim().Replace("'", "''")));
            if (aDocs.Length > 0)
                return aDocs[0];
            sMsg = "Tipo de documento não configurado: " + sCode;
            return null;
        }

        #endregion

        // Substitui as palavras-chave [COLUNA] pelos valores da linha do vendedor (p.ex. [VNDCOD], [VNDNOM], [USRUSR]) e
        // [TERMINAL], [STORE], [COMPANY] e [TABLE].
        // bQuoted põe cada valor entre plicas; bEscapeQuotes duplica as plicas dos valores.
        public static string pCheckKeywords(DataRow drSalesman, string sText, string sTable, int iStore, int iCompany, int iTerminal, bool bQuoted, bool bEscapeQuotes)
        {
            if (string.IsNullOrEmpty(sText) || sText.IndexOf('[') < 0)
                return sText ?? "";
            Func<string, string> fValue = s =>
            {
                s = bEscapeQuotes ? s.Replace("'", "''") : s;
                return bQuoted ? "'" + s + "'" : s;
            };
            string sResult = sText.Replace("[TERMINAL]", fValue(iTerminal.ToString())).Replace("[STORE]", fValue(iStore.ToString()))
                .Replace("[COMPANY]", fValue(iCompany.ToString())).Replace("[TABLE]", fValue(sTable));
            if (drSalesman != null)
                foreach (DataColumn dc in drSalesman.Table.Columns)
                    sResult = sResult.Replace("[" + dc.ColumnName + "]", fValue(drSalesman[dc].ToString().Trim()));
            return sResult;
        }
    }
}
