/*
 * Partial MainWindow code that loads ERP-specific settings into the parameter store, manages the
 * fiscal-year rollover and sends notifications. Most values pass through cDatabase.pGetParValue /
 * pSetParValue, so the setup methods here fill parameters that other code reads later. Sync
 * notifications build an HTML body from the driver log table and send it by SMTP or Outlook, then
 * move the sent attachments to a backup folder. pGetEXR reads and may rewrite the fiscal-year rows
 * in MSTEM. The static My MSS routine looks up one document header and sends either Firebase push
 * messages or an SMTP email about its status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using MSSDatabase;
using MSSDriver;
using MSSDefinitions;
using MSSDUtils;
using System.Windows.Threading;
using MSSXD;

namespace ToPC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sends the sync notification with the given attachments, or a bare test message when
        /// bTestEmail is set. On failure it reports through cDatabase.iErrorCode, the INI file or
        /// iErroLogs rather than by throwing.
        /// </summary>
        private void SendEmailMsg(string[] sAttachments)
        {
            string sNotTo1 = cDatabase.pGetParValue("CFGNotTo1");
            string sNotTo2 = cDatabase.pGetParValue("CFGNotTo2");
            string sNotFrom = cDatabase.pGetParValue("CFGNotFrom");
            string sNotSubject = "";
            string sNotBody = "Email de notificação de sincronização do terminal " + cDatabase.iSyncTerminal.ToString() + "<br />";
            string sNotUserName = cDatabase.pGetParValue("CFGNotUserName");
            string sNotPassword = "";
            string sPass;
            string sNotPasswordEncrypted = cDatabase.pGetParValue("CFGNotPassword");
            // A stored password starting with the ENCRYPTED: prefix has the prefix stripped and
            // the rest decrypted with the database encryption password and a fixed second key. Any
            // other value is used as plain text.
            if (cStrings.sysLeft(sNotPasswordEncrypted, "ENCRYPTED:".Length) == "ENCRYPTED:")
            {
                sNotPasswordEncrypted = cStrings.sysMiddle(sNotPasswordEncrypted, "ENCRYPTED:".Length);
                cEncryption.Decrypt_MSS(sNotPasswordEncrypted, cDatabase.sEncryptionPassword, "<default-encryption-password>", out sNotPassword, out sPass);
            }
            else
                sNotPassword = sNotPasswordEncrypted;
            string sNotSMTP = cDatabase.pGetParValue("CFGNotSMTP");
            int iNotPort = cConversions.sysStringToInt(cDatabase.pGetParValue("CFGNotPort"));
            int iNotSSL = cConversions.sysStringToInt(cDatabase.pGetParValue("CFGNotSSL"));

            // In test mode the subject is fixed and the body is emptied, so the terminal line set
            // above is dropped and no logs are loaded.
            if (bTestEmail)
            {
                sNotSubject = "Test Email";
                sNotBody = "";
            }
            else
            {
                // Fills cDatabase.tLogs for sLogStamp, which the loop below reads. The subject
                // template has its keywords expanded for the current salesman and terminal, then
                // the " <ToPC> " marker is appended.
                cDatabase.Drv_GetLogs(sLogStamp, GetResourceString("ErrMsg_LoadDrvLogs"));
                sNotSubject = cDriver.pCheckKeywords(cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGNotSubject"), "ART", 1, 1, cDatabase.iSyncTerminal, false, false) + " <ToPC> ";
                foreach (DataRow dr in cDatabase.tLogs.Rows)
                {
                    // When CFGNotSync is "2", log rows with LOGSTS "5" are left out of the body.
                    // Each other row adds its LOGMSG, plus " - LOGOBS" for status "1", and ends
                    // with an HTML line break.
                    if (cDatabase.pGetParValue("CFGNotSync") == "2" && dr["LOGSTS"].ToString() != "1" && dr["LOGSTS"].ToString() == "5") continue;
                    sNotBody += dr["LOGMSG"].ToString();
                    if (dr["LOGSTS"].ToString() == "1") sNotBody += " - " + dr["LOGOBS"].ToString();
                    sNotBody += "<br />";
                }
            }

            string sResult = "";
            // Both configured recipients are added after trimming, even when one of them is empty.
            List<String> tTo = new List<String>();
            tTo.Add(sNotTo1.Trim());
            tTo.Add(sNotTo2.Trim());

            // A configured SMTP user name selects authenticated SMTP with the host, port and SSL
            // settings. Without one, the mail goes through Outlook and those settings are not
            // used. An empty result string means success.
            if (cDatabase.pGetParValue("CFGNotUserName") != "")
                sResult = cUtils.sysSendEmailSMTP(sNotUserName, sNotPassword, sNotSMTP, sNotFrom, tTo.ToArray(), sNotSubject, sNotBody, sAttachments, iNotPort, iNotSSL, false);
            else
                sResult = cUtils.sysSendEmailOutlook(tTo.ToArray(), sNotSubject, sNotBody, sAttachments);

            if (sResult == "")
            {
                // After a successful send, each attachment is moved to ToPC\Backup under
                // sTerFolder unless bMYMSS is set. File.Move throws if a file with that name
                // already exists there.
                if (sAttachments != null)
                {
                    foreach (string sAttach in sAttachments)
                    {
                        string sFileName = System.IO.Path.GetFileName(sAttach);

                        if (!bMYMSS)
                            File.Move(sAttach, sTerFolder + "\\ToPC\\Backup\\" + sFileName);
                    }
                }   
            }
            else
            {
                // A failed test send sets error code 98 and writes the error text to
                // TESTMAIL/ERROR in MSSBO.INI beside the executable. A failed sync send only
                // raises iErroLogs, and only when an error code is already set and CFGNotSync is
                // "2".
                if (bTestEmail)
                {
                    cDatabase.iErrorCode = 98;
                    cIniFile.sysIniWriteValue(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MSSBO.INI", "TESTMAIL", "ERROR", sResult);
                }
                else if (sResult != "" && cDatabase.iErrorCode > 0 && cDatabase.pGetParValue("CFGNotSync") == "2")
                    iErroLogs = 1;
            }
        }

        /// <summary>
        /// Copies settings from the driver INI file, the Artcmd.ini file in the API folder and
        /// three ERP tables into parameters. It stops at the first query that returns null and
        /// reports it in sMsg. The parameters filled before that point keep their new values.
        /// </summary>
        private void pSetArtParams(out string sMsg)
        {
            sMsg = "";
      
            string sIniFile = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MSS_DriverCfg.ini";
            // Only the exact value "1" turns ASCII document import on; any other value, including
            // a missing one, stores "0".
            string sImportIsAscii = cIniFile.sysIniReadValue(sIniFile, "CONFIG", "Artsoft_Doc_ImportASCII");
            if(sImportIsAscii == "1")
                cDatabase.pSetParValue("CFGArtImportDocAscii", "1");
            else
                cDatabase.pSetParValue("CFGArtImportDocAscii", "0");

            string sIniArtCmd = cDatabase.pGetParValue("CFGPathAPI") + "\\Artcmd.ini";
            string sPathFch = cIniFile.sysIniReadValue(sIniArtCmd, "CONFIG", "PathFch");
            string sNomeEmp = cIniFile.sysIniReadValue(sIniArtCmd, "CONFIG", "NomeEmp");
            cDatabase.pSetParValue("CFGArtTempEmpresa", sPathFch + "\\" + sNomeEmp + ".Art\\Temp");

            

            string sQry = "select PrefConta from TabContasTer where Codigo=320 and Familia=1 and Subfamilia=1";
            DataTable dt = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
            if (dt == null)
            {
                sMsg = "Erro a carregar TabContasTer";
                return;
            }
            if(dt.Rows.Count > 0)
            {
                // Only the first row's PrefConta is used, and an empty result leaves
                // CFGCliContaPref unchanged.
                cDatabase.pSetParValue("CFGCliContaPref", dt.Rows[0][0].ToString());
            }
            dt.Rows.Clear();
            dt.Columns.Clear();

            sQry = "select NrDigitCli, NrDigitFil, NrDigitQtd, MaskArt from DadosGeraisArtSoft Where Codigo=20 and Familia=0";
            dt = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
            // iNumDigCli stays 0 when DadosGeraisArtSoft has no row. It is used later to cut the
            // company customer number to length.
            int iNumDigCli = 0;
            if(dt == null)
            {
                sMsg = "Erro a carregar DadosGeraisArtSoft";
                return;
            }
            if (dt.Rows.Count > 0)
            {
                cDatabase.pSetParValue("CFGNDigCliNumero", dt.Rows[0][0].ToString());
                iNumDigCli= cConversions.sysStringToInt(dt.Rows[0][0].ToString());
                cDatabase.pSetParValue("CFGNDigFilial", dt.Rows[0][1].ToString());
            }
            dt.Rows.Clear();
            dt.Columns.Clear();

            

            sQry = "select NrCliente, CodDist, PvpDscMax from DadosGerais Where Codigo=10";
            dt = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
            if (dt == null)
            {
                sMsg = "Erro a carregar DadosGerais";
                return;
            }
            if (dt.Rows.Count > 0)
            {
                cDatabase.pSetParValue("CFGCliEmpresa", dt.Rows[0][0].ToString());

                // The district code decides CFGIVALocal: below 30 gives "1", 30 to 40 inclusive
                // gives "2", and above 40 gives "3". For example, 35 gives "2" and 41 gives "3".
                int iDistrictCode = cConversions.sysStringToInt(dt.Rows[0][1].ToString());
                if (iDistrictCode < 30)
                    cDatabase.pSetParValue("CFGIVALocal", "1");
                else if (iDistrictCode >= 30 && iDistrictCode <= 40)
                    cDatabase.pSetParValue("CFGIVALocal", "2");
                else
                    cDatabase.pSetParValue("CFGIVALocal", "3");

                cDatabase.pSetParValue("CFGPrecoRefDesconto", dt.Rows[0][2].ToString());
            }
            else
            {
                // Without a DadosGerais row, the existing company customer number is padded with
                // nines and cut to iNumDigCli characters. For example, "12" with 6 digits becomes
                // "129999". Discount reference price and IVA region then fall back to "0" and "1".
                string sNCli = cDatabase.pGetParValue("CFGCliEmpresa");
                sNCli += "999999999999999999999999999";

                sNCli = cStrings.sysLeft(sNCli, iNumDigCli);
                cDatabase.pSetParValue("CFGCliEmpresa", sNCli);
                cDatabase.pSetParValue("CFGPrecoRefDesconto", "0");
                cDatabase.pSetParValue("CFGIVALocal", "1");
            }
        }

        /// <summary>
        /// Caches the GCO document-type values of classes FAC and TER in dtTipoDocGco. The query
        /// message is not inspected, so the field holds whatever the call returns, which can be
        /// null.
        /// </summary>
        private void pSetGcoParams()
        {
            string sQry = "SELECT CLan, Valor FROM TLPro WHERE (Cls IN ('FAC', 'TER')) AND (CProp = 'TDoc') AND (Valor <> '')";
            string sMsg = "";
            dtTipoDocGco = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
        }

        /// <summary>
        /// Caches payment modes with their bank document type in dtTipoDocBanNxt. It then copies
        /// the first ParamApl row into the global days, IVA region and default currency parameters.
        /// CFGIVALocal is also written by pSetArtParams, so whichever runs last decides the value.
        /// </summary>
        private void pSetNxtParams()
        {
            string sQry = "SELECT CODIGO, DOCBAN FROM MODOPGT";
            string sMsg = "";
            dtTipoDocBanNxt = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
            sQry = "SELECT DiasAtr, RegIVANC, MoedaNac FROM ParamApl";
            DataTable dtScript = cDatabase.ERP_RunQryWithResult(sQry, out sMsg);
            if (dtScript != null && dtScript.Rows.Count > 0)
            {
                cDatabase.pSetParValue("CFGNDiasGlobal", dtScript.Rows[0]["DiasAtr"].ToString());
                cDatabase.pSetParValue("CFGIVALocal", dtScript.Rows[0]["RegIVANC"].ToString());
                cDatabase.pSetParValue("CFGMoedaDefault", dtScript.Rows[0]["MoedaNac"].ToString());
            }
        }

        /// <summary>
        /// Returns true only when the query succeeds and its first column in the first row is an
        /// integer above 0. A query message or a non-integer value is caught and returned in sMsg
        /// with false. A zero count returns false and leaves the default message text in sMsg.
        /// </summary>
        private bool pGetGcoDocumentOK(string sSQL, out string sMsg)
        {
            bool bRet = false;
            string sMessage = "No message returns of the server";
            sMsg = sMessage;

            try
            {
                DataTable dt = cDatabase.ERP_RunQryWithResult(sSQL, out sMessage);

                if (sMessage != "") throw new Exception(sMessage);
                if (dt != null && dt.Rows.Count > 0 && Int32.Parse(dt.Rows[0][0].ToString()) > 0)
                {
                    bRet = true;
                    sMsg = "";
                }
            }
            catch (Exception e)
            {
                sMsg = e.Message;
                bRet = false;
            }
            return bRet;
        }

        // get ressource string
        public static string GetResourceString(string sResourceName)
        {
            // FindResource throws when the key is not found, and the cast throws when the resource
            // is not a string.
            return (string)System.Windows.Application.Current.FindResource(sResourceName);
        }

        /// <summary>
        /// Resolves assemblies the runtime cannot find by loading a DLL with the same simple name
        /// from the CFGPathAPI folder. Returning null when the file is absent lets the original
        /// load failure go ahead.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolvePRI(object sender, ResolveEventArgs args)
        {
            string sAssemblyFile;
            AssemblyName assemblyName = new AssemblyName(args.Name);
            sAssemblyFile = System.IO.Path.Combine(cDatabase.pGetParValue("CFGPathAPI"),assemblyName.Name + ".dll");
            
            if (File.Exists(sAssemblyFile) == false) return null;

            return Assembly.LoadFile(sAssemblyFile);
        }

        /// <summary>
        /// Returns the current year as text unless the stored fiscal year has ended and a rollover
        /// runs, in which case it returns the new fiscal-year code. Any failure returns an empty
        /// string with the reason in sMsg.
        /// </summary>
        private string pGetEXR(out string sMsg)
        {
            string sRet= DateTime.Now.Year.ToString();
            sMsg = "";

            string sExr = "";
            string sStart = "";
            string sEnd = "";
            string sMode = "";
            string sNewExr = "";
            string sNewExrStart = "";
            string sNewExrEnd = "";
            string sNewExrInfinite = "";

            try
            {
                // Reads all fiscal-year settings in one query. Names that are missing keep their
                // empty defaults, and an empty EXR_END skips the rollover.
                DataTable dt = cDatabase.BO_RunQryWithResult("SELECT TEMPAR, TEMVAL FROM MSTEM WHERE TEMPAR IN('EXR','EXR_START','EXR_END','NEW_EXR_MODE','NEW_EXR','NEW_EXR_START','NEW_EXR_END','NEW_EXR_INFINITE')",out sMsg);
                if (sMsg != "") throw new Exception(sMsg);
                if(dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        switch (dr[0].ToString())
                        {
                            case "EXR":
                                sExr = dr[1].ToString();
                                break;
                            case "EXR_START":
                                sStart = dr[1].ToString();
                                break;
                            case "EXR_END":
                                sEnd = dr[1].ToString();
                                break;
                            case "NEW_EXR_MODE":
                                sMode = dr[1].ToString();
                                break;
                            case "NEW_EXR":
                                sNewExr = dr[1].ToString();
                                break;
                            case "NEW_EXR_START":
                                sNewExrStart = dr[1].ToString();
                                break;
                            case "NEW_EXR_END":
                                sNewExrEnd = dr[1].ToString();
                                break;
                            case "NEW_EXR_INFINITE":
                                sNewExrInfinite = dr[1].ToString();
                                break;
                        }
                    }
                }
                if(sEnd != "")
                {
                    // Today, converted to MSS date form and back, is compared with EXR_END. The
                    // rollover happens only when today is strictly after the end date.
                    if (cConversions.sysMSSDateToDateTime(cConversions.sysDateToMSSDate(DateTime.Now)) > cConversions.sysMSSDateToDateTime(sEnd))
                    {
                        // A rollover needs mode "A" or "S" and a new start and end that both
                        // include today. Otherwise it throws, so the caller gets an empty result
                        // and the change-of-year message.
                        if (sMode != "A" && sMode != "S") throw new Exception("Detectada mudança de exercício! Contacte o administrador de sistema para proceder à actualização necessária!");
                        if ((sNewExrStart != "" && sNewExrEnd != "" && cConversions.sysMSSDateToDateTime(cConversions.sysDateToMSSDate(DateTime.Now)) >= cConversions.sysMSSDateToDateTime(sNewExrStart) && cConversions.sysMSSDateToDateTime(cConversions.sysDateToMSSDate(DateTime.Now)) <= cConversions.sysMSSDateToDateTime(sNewExrEnd)) == false) throw new Exception("Detectada mudança de exercício! Contacte o administrador de sistema para proceder à actualização necessária!");

                        if (sMode == "A")
                        {
                            // Mode "A" sets TPDULN to TPDPNS minus one, with 0 as the floor, for
                            // the rows where TPDTER is -1. Mode "S" instead sets TPDPNS to TPDULN
                            // plus one.
                            cDatabase.BO_RunQryNoResult("Update MSTPD Set TPDULN = CASE WHEN TPDPNS > 1 THEN TPDPNS - 1 ELSE 0 END Where TPDTER = -1", out sMsg);
                            if(sMsg != "") throw new Exception(sMsg);
                        }                        
                        else if (sMode == "S")
                        {
                            cDatabase.BO_RunQryNoResult("Update MSTPD Set TPDPNS = (TPDULN + 1) Where TPDTER = -1", out sMsg);
                            if (sMsg != "") throw new Exception(sMsg);
                        }
                        // The new code is NEW_EXR with [YEAR] replaced by the current four-digit
                        // year; for example, "A[YEAR]" becomes "A" followed by that year. EXR,
                        // EXR_START and EXR_END are then rewritten as separate updates with no
                        // transaction here, so a failure partway keeps the earlier updates.
                        sRet = sNewExr.Replace("[YEAR]", DateTime.Now.Year.ToString());
                        cDatabase.BO_RunQryNoResult("Update MSTEM Set TEMVAL = " + cStrings.sysQuotedStr(sRet) + " Where TEMPAR = 'EXR'", out sMsg);
                        if (sMsg != "") throw new Exception(sMsg);
                        cDatabase.BO_RunQryNoResult("Update MSTEM Set TEMVAL = " + cStrings.sysQuotedStr(sNewExrStart) + " Where TEMPAR = 'EXR_START'", out sMsg);
                        if (sMsg != "") throw new Exception(sMsg);
                        cDatabase.BO_RunQryNoResult("Update MSTEM Set TEMVAL = " + cStrings.sysQuotedStr(sNewExrEnd) + " Where TEMPAR = 'EXR_END'", out sMsg);
                        if (sMsg != "") throw new Exception(sMsg);
                        // When mode "S" and NEW_EXR_INFINITE is "S", the next range is prepared
                        // ahead of time. The first four characters of NEW_EXR_START and
                        // NEW_EXR_END are read as a number and raised by one, and characters 4 to
                        // 7 are kept, so "1000xxxx" becomes "1001xxxx".
                        if(sMode == "S" && sNewExrInfinite == "S")
                        {
                            int iEXR = cConversions.sysStringToInt(cStrings.sysLeft(sNewExrStart, 4)) + 1;
                            cDatabase.BO_RunQryNoResult("Update MSTEM Set TEMVAL = " + cStrings.sysQuotedStr((cConversions.sysStringToInt(cStrings.sysLeft(sNewExrEnd, 4)) + 1).ToString() + cStrings.sysMiddle(sNewExrEnd, 4, 4)) + " Where TEMPAR = 'NEW_EXR_END'", out sMsg);
                            if (sMsg != "") throw new Exception(sMsg);
                            cDatabase.BO_RunQryNoResult("Update MSTEM Set TEMVAL = " + cStrings.sysQuotedStr(iEXR.ToString() + cStrings.sysMiddle(sNewExrStart, 4, 4)) + " Where TEMPAR = 'NEW_EXR_START'", out sMsg);
                            if (sMsg != "") throw new Exception(sMsg);
                        }

                    }
                }
            }
            catch(Exception e)
            {
                sMsg = e.Message;
                sRet = "";
            }

            return sRet;
        }

        #region My MSS

        //sEXR, sTPD, sSER, iNDC
        private static bool MyMSSSendNotification(string sEXR, string sTPD, string sSER, int iNDC, string sStatus, int iType /*2-push   3-email*/)
        {
            string sSmtpServer = "";
            int iSmtpPort = 0;
            int iSmtpSecure = 0;
            string sSmtpUser = "";
            string sSmtpPass = "";
            string sSmtpSender = "";
            string sMsgSubject = "";
            string sMsgBody = "";
            string sMsgAttachFile = "";
            string sMsg = "";
            string sImsg = "";
            string sData = "";
            string sPushMsg = "";
            string sCompanyName = "";
            DataRow drDocCab = null;
            int iAttachTerminal = 0;
            int iGenAttachOnServer = 0;


            // The document header is matched on fiscal year, document type, series and number, and
            // only the first matching row is used.
            DataTable dtDocCab = cDatabase.BO_RunQryWithResult("SELECT * FROM MSDCC WHERE DCCEXR = " + cStrings.sysQuotedStr(sEXR) + " AND DCCTPD = " + cStrings.sysQuotedStr(sTPD) + " AND DCCSER = " + cStrings.sysQuotedStr(sSER) + " AND DCCNDC = " + iNDC.ToString(), out sMsg);
            if (sMsg != "") throw new Exception(sMsg);
            if (dtDocCab != null && dtDocCab.Rows.Count > 0)
                drDocCab = dtDocCab.Rows[0];
            if (drDocCab == null)
                throw new Exception("Documento não encontrado");

            DataTable dtCompanyName = cDatabase.BO_RunQryWithResult("SELECT CFGVAL FROM BOMSCFG WHERE CFGGRP = 'Company' AND CFGPAR = 'Name'", out sMsg);
            if (sMsg != "") throw new Exception(sMsg);
            if (dtCompanyName != null && dtCompanyName.Rows.Count > 0)
            {
                sCompanyName = dtCompanyName.Rows[0][0].ToString();
            }

            if(iType == 2)
            {
                // The status text is the first field of the MSTEM value DOCSTS_<status>, split on
                // sMSSSEPACL. Without that row, no push message is sent.
                DataTable dtStatusMsg = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = " + cStrings.sysQuotedStr("DOCSTS_" + sStatus), out sMsg);
                if (sMsg != "") throw new Exception(sMsg);
                if (dtStatusMsg != null && dtStatusMsg.Rows.Count > 0)
                {
                    sImsg = cStrings.sysExtractString(dtStatusMsg.Rows[0][0].ToString(), 1, cStrings.sMSSSEPACL);

                    sMsgSubject = sCompanyName + " - Encomenda nº " + sEXR + " " + sSER + "/" + iNDC.ToString();
                    sMsgBody = "A sua encomenda encontra-se no estado: " + sImsg;

                    // The push target is the DEVICE_PUSHID stored for the current user. An empty
                    // or missing ID throws before anything is sent.
                    DataTable dtPush = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMUSM = " + cStrings.sysQuotedStr(cDatabase.sUser.Trim()) + " AND TEMPAR = 'DEVICE_PUSHID'", out sMsg);
                    if (sMsg != "") throw new Exception(sMsg);
                    if (dtPush != null && dtPush.Rows.Count > 0)
                        sData = dtPush.Rows[0][0].ToString();

                    if(sData == "")
                        throw new Exception("Não existe ID de push notification para o utilizador " + cDatabase.sUser.Trim());

                    // Three Firebase messages go to the same device. The first is a plain
                    // notification with the company in the title. The second carries data built by
                    // CreateDataJSON type 3 with the shorter title. The third carries data from
                    // type 1 with empty texts.
                    cUtils.sysSendPushNotificationFirebase(sMsgSubject, sMsgBody, sData, "");

                    sMsgSubject = "Encomenda nº " + sEXR + " " + sSER + "/" + iNDC.ToString();
                    sPushMsg = CreateDataJSON(drDocCab, 3, sMsgSubject, sMsgBody);
                    cUtils.sysSendPushNotificationFirebase(sMsgSubject, sMsgBody, sData, sPushMsg);

                    sPushMsg = CreateDataJSON(drDocCab, 1, "", "");
                    cUtils.sysSendPushNotificationFirebase(sMsgSubject, sMsgBody, sData, sPushMsg);
                }
            }
            else
            {
                // SMTP settings and the per-status subject, body and attachment flag come from
                // MSTEM in one query. The switch only knows statuses 0 to 4, so any other status
                // leaves the subject, body and attachment flag at their defaults.
                DataTable dtSettings = cDatabase.BO_RunQryWithResult("SELECT TEMPAR, TEMVAL FROM MSTEM WHERE TEMPAR IN('SMTP_SERVER','SMTP_PORT','SMTP_SECURE','SMTP_USER','SMTP_PASS','SMTP_SENDER'," + cStrings.sysQuotedStr("MSG_SUBJECT_" + sStatus) + "," + cStrings.sysQuotedStr("MSG_BODY_" + sStatus) + ", " + cStrings.sysQuotedStr("MSG_ATTACH_FILE_" + sStatus) + ")", out sMsg);
                if (sMsg != "") throw new Exception(sMsg);
                if (dtSettings != null && dtSettings.Rows.Count > 0)
                {
                    foreach(DataRow dr in dtSettings.Rows)
                    {
                        switch(dr[0].ToString())
                        {
                            case "SMTP_SERVER":
                                sSmtpServer = dr[1].ToString();
                                break;
                            case "SMTP_PORT":
                                iSmtpPort = cConversions.sysStringToInt(dr[1].ToString());
                                break;
                            case "SMTP_SECURE":
                                iSmtpSecure = cConversions.sysStringToInt(dr[1].ToString());
                                break;
                            case "SMTP_USER":
                                sSmtpUser = dr[1].ToString();
                                break;
                            case "SMTP_PASS":
                                sSmtpPass = dr[1].ToString();
                                break;
                            case "SMTP_SENDER":
                                sSmtpSender = dr[1].ToString();
                                break;
                            case "MSG_SUBJECT_0":
                            case "MSG_SUBJECT_1":
                            case "MSG_SUBJECT_2":
                            case "MSG_SUBJECT_3":
                            case "MSG_SUBJECT_4":
                                sMsgSubject = dr[1].ToString();
                                break;
                            case "MSG_BODY_0":
                            case "MSG_BODY_1":
                            case "MSG_BODY_2":
                            case "MSG_BODY_3":
                            case "MSG_BODY_4":
                                sMsgBody = dr[1].ToString();
                                break;
                            case "MSG_ATTACH_FILE_0":
                            case "MSG_ATTACH_FILE_1":
                            case "MSG_ATTACH_FILE_2":
                            case "MSG_ATTACH_FILE_3":
                            case "MSG_ATTACH_FILE_4":
                                iGenAttachOnServer = cConversions.sysStringToInt(dr[1].ToString());
                                break;
                        }
                    }

                    // Subject and body templates are filled from the document header by ParseMSG,
                    // and the company name is put in front of the subject.
                    sMsgSubject = sCompanyName + " - " + ParseMSG(sMsgSubject, drDocCab);
                    sMsgBody = ParseMSG(sMsgBody, drDocCab);

                    // An attachment flag of 1 makes the server build the attachment from the
                    // LAYOUT_ATTACHMENT layout with the TERDFT terminal, which is 0 when unset.
                    // The path returned by CreateAttachmentDocument is attached, and no attachment
                    // is added when no layout is stored.
                    if (iGenAttachOnServer == 1)
                    {
                        DataTable dtLayout = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'LAYOUT_ATTACHMENT'", out sMsg);
                        if (sMsg != "") throw new Exception(sMsg);
                        if (dtLayout != null && dtLayout.Rows.Count > 0) sMsgAttachFile = dtLayout.Rows[0][0].ToString();

                        dtLayout = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'TERDFT'", out sMsg);
                        if (sMsg != "") throw new Exception(sMsg);
                        if (dtLayout != null && dtLayout.Rows.Count > 0) iAttachTerminal = cConversions.sysStringToInt(dtLayout.Rows[0][0].ToString());

                        if (sMsgAttachFile != "")
                        {
                            sMsgAttachFile = CreateAttachmentDocument(sEXR, sTPD, sSER, iNDC, iAttachTerminal, sMsgAttachFile, out sMsg);
                            if (sMsg != "") throw new Exception(sMsg);
                        }
                    }

                    string sSmtpPassCript = sSmtpPass;
                    // The same ENCRYPTED: prefix rule as the sync email applies to the stored SMTP
                    // password.
                    if (cStrings.sysLeft(sSmtpPassCript, "ENCRYPTED:".Length) == "ENCRYPTED:")
                    {
                        sSmtpPassCript = cStrings.sysMiddle(sSmtpPassCript, "ENCRYPTED:".Length);
                        cEncryption.Decrypt_MSS(sSmtpPassCript, cDatabase.sEncryptionPassword, "<default-encryption-password>", out sSmtpPass, out sMsg);
                    }
                    else
                        sSmtpPass = sSmtpPassCript;

                    List<String> lstTo = new List<String>();
                    // The only recipient is the current user name, trimmed, so that name is used
                    // as the email address.
                    lstTo.Add(cDatabase.sUser.Trim());

                    List<String> lstAttach = new List<String>();
                    if (sMsgAttachFile != "") lstAttach.Add(sMsgAttachFile);

                    cUtils.sysSendEmailSMTP(sSmtpUser, sSmtpPass, sSmtpServer, sSmtpSender, lstTo.ToArray(), sMsgSubject, sMsgBody, lstAttach.ToArray(), iSmtpPort, iSmtpSecure, false);
                }    
            }

       
            return true;
            }
    #endregion My MSS
}
}
