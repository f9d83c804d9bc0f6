/*
 * Sends ERP work to the ERP-specific helper class chosen by the stored "CFGERPCode" parameter, and
 * often also by "CFGVersion_Number". The code is re-read from the parameter store on every call.
 * The init and unload methods load and release the chosen ERP's API. The integration methods pass
 * one DataRow (a customer or supplier, a delivery place, a contact, a daily record or an expense)
 * to that ERP's helper, along with the current salesman and, for some ERPs, a database handle and
 * the product version. For the Sage X3 code "11", the helper returns a batch of SQL statements
 * joined by a separator, and this code runs them inside one ERP transaction. Any ERP code or
 * version that a method does not handle returns true with an empty message, so the caller sees
 * success with nothing done.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;

using MSSDatabase;
using MSSDUtils;
using MSSDriver;
using MSSArtsoft;
using MSSEticadata19;
using MSSSage100c;
using MSSSageBusiness;
using MSSSage50c;
using MSSSageRetail;
using MSSSageX3;
using MSSSendys;
using MSSXD;

namespace ToPC
{
    /// <summary>
    /// Interação lógica para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region EVENTOS

        /// <summary>
        /// Splits a command line into the program part and its argument tail. When a double quote
        /// is present, the file part runs up to and including the second quote. For example, `"C:\a
        /// b\x.exe" /s` has quotes at 0 and 13, so sFile is the first 14 characters, `"C:\a
        /// b\x.exe"`. Otherwise the file part is the first space-separated piece. sArgs is
        /// everything after sFile, including any leading space (" /s" here).
        /// </summary>
        void pGetFile_ArgsFromCommand(string sCommand, out string sFile, out string sArgs)
        {
            int pos1;
            int pos2;

            pos1 = sCommand.IndexOf("\"");
            // The search for the closing quote starts just after the first quote. When no quote
            // exists, pos1 is -1, so this searches from index 0, and the result is not used by the
            // unquoted branch.
            pos2 = sCommand.IndexOf("\"", pos1 + 1);
            if (pos1 >= 0)
            {
                sFile = cStrings.sysLeft(sCommand, pos2 + 1);
            }
            else
            {
                sFile = cStrings.sysExtractString(sCommand, 1, " ");
            }
            // This relies on sFile being a prefix of sCommand in both branches, because only its
            // length is used to cut the arguments off.
            sArgs = sCommand.Substring(sFile.Length);
        }

        /// <summary>
        /// Loads the API of the configured ERP and reports whether it is ready. It returns false
        /// with a message in sMsg when loading fails. ERP codes with no case here, and Eticadata
        /// versions other than "3", return true without loading anything. pToPCERP_UnloadAPI
        /// releases the same API, using the same code and version checks.
        /// </summary>
        bool pToPCERP_InitAPI(out string sMsg)
        {
            // This receives the numeric error code that cArtsoft.pInitAPI sets when it fails. It
            // is read only on that failure path.
            long lErr = 0;

            //--

            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1": //Human

                    // On failure, each known negative code from -1 to -9 replaces sMsg with a
                    // localized resource text. Any other code keeps whatever message pInitAPI
                    // wrote.
                    if (!cArtsoft.pInitAPI(ref lErr, ref sMsg))
                    {
                        switch (lErr)
                        {
                            case -1: sMsg = GetResourceString("ErrMsg_ARTPathFCH"); break;
                            case -2: sMsg = GetResourceString("ErrMsg_ARTEmpresa"); break;
                            case -3: sMsg = GetResourceString("ErrMsg_ARTLicenca"); break;
                            case -4: sMsg = GetResourceString("ErrMsg_ARTTabGeral"); break;
                            case -5: sMsg = GetResourceString("ErrMsg_ARTTabEmpresa"); break;
                            case -6: sMsg = GetResourceString("ErrMsg_ARTConfLicenca"); break;
                            case -7: sMsg = GetResourceString("ErrMsg_ARTRemote"); break;
                            case -8: sMsg = GetResourceString("ErrMsg_ARTUnknown"); break;
                            case -9: sMsg = GetResourceString("ErrMsg_ARTErrorOverflow"); break;
                        }

                        return false;
                    }

                    return true;

                case "2": //Eticadata

                    // Only Eticadata version "3" has an API to load. Any other version is treated
                    // as ready.
                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19
                            return cEticadata19.pInitAPI(cDatabase.pGetParValue("CFGSeccaoGeral"), ref sMsg);
                        default:
                            return true;
                    }

                case "4": //Sage

                    // Version "2" selects the Sage Business helper, and every other version number
                    // falls to the Sage100c helper.
                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "2": // SAGE B1
                            return cSAGEBusiness.pInitAPI(ref sMsg);

                        default: // SAGE100C - SAGE200C - SAGE1000C
                            return cSage100c.pInitAPI(ref sMsg);
                    }

                case "7": //MSDynamics
                    return true;

                case "9": //Primavera

                    // Version "2" selects the MSSPrimavera9 assembly, and any other value selects
                    // MSSPrimavera10. The unload and integration methods below choose between the
                    // two with the same test.
                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        // Primavera ErpBS8k
                        return MSSPrimavera9.cPrimavera.pInitAPI(ref sMsg);
                    }
                    else
                    {
                        // Primavera ErpBS10 e 11
                        return MSSPrimavera10.cPrimavera.pInitAPI(ref sMsg);
                    }

                case "14": //Sage50C

                    // Sage 50C
                    return cSage50c.pInitAPI(ref sMsg);

                case "12": //Sage Retail

                    // SageRetail
                    return cSageRetail.pInitAPI(ref sMsg);

                case "15": //PeopleNet

                    // Before the PeopleNet API is loaded, seven support DLLs are copied from the
                    // "bin\xdgc" folder under the configured API path into the folder of the
                    // running assembly. Each block copies its DLL only if the source exists. If
                    // the target is missing, the copy always happens. If the target already
                    // exists, it is overwritten only when FileIsLocked reports that it can be
                    // opened exclusively, so a copy that is held open is left in place.
                    try
                    {
                        // This value is joined directly to the relative DLL paths with plain
                        // string concatenation, with no Path.Combine. The resulting path therefore
                        // depends on whether the stored value ends with a separator.
                        string dllfilepath = cDatabase.pGetParValue("CFGPathAPI");

                        // The first three DLLs are looked up under dllfilepath + "bin\xdgc"
                        // without a leading backslash.
                        if (File.Exists(dllfilepath + "bin\\xdgc\\XDPeople.GC.Core.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.GC.Core.dll"))
                            {
                                File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.GC.Core.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.GC.Core.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.GC.Core.dll"))
                                    File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.GC.Core.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.GC.Core.dll", true);
                            }
                        }

                        if (File.Exists(dllfilepath + "bin\\xdgc\\XDPeople.License.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.License.dll"))
                            {
                                File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.License.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.License.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.License.dll"))
                                    File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.License.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.License.dll", true);
                            }
                                
                        }

                        if (File.Exists(dllfilepath + "bin\\xdgc\\XDPeople.NET.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.NET.dll"))
                            {
                                File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.NET.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.NET.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.NET.dll"))
                                    File.Copy(dllfilepath + "bin\\xdgc\\XDPeople.NET.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\XDPeople.NET.dll", true);
                            }
                        }

                        // This DLL and the following three are looked up under dllfilepath +
                        // "\bin\xdgc", with a leading backslash.
                        if (File.Exists(dllfilepath + "\\bin\\xdgc\\BouncyCastle.Crypto.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BouncyCastle.Crypto.dll"))
                            {
                                File.Copy(dllfilepath + "\\bin\\xdgc\\BouncyCastle.Crypto.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BouncyCastle.Crypto.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BouncyCastle.Crypto.dll"))
                                    File.Copy(dllfilepath + "\\bin\\xdgc\\BouncyCastle.Crypto.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BouncyCastle.Crypto.dll", true);
                            }
                        }

                        if (File.Exists(dllfilepath + "\\bin\\xdgc\\Newtonsoft.Json.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Newtonsoft.Json.dll"))
                            {
                                File.Copy(dllfilepath + "\\bin\\xdgc\\Newtonsoft.Json.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Newtonsoft.Json.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Newtonsoft.Json.dll"))
                                    File.Copy(dllfilepath + "\\bin\\xdgc\\Newtonsoft.Json.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Newtonsoft.Json.dll", true);
                            }
                        }

                        if (File.Exists(dllfilepath + "\\bin\\xdgc\\MySql.Data.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MySql.Data.dll"))
                            {
                                File.Copy(dllfilepath + "\\bin\\xdgc\\MySql.Data.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MySql.Data.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MySql.Data.dll"))
                                    File.Copy(dllfilepath + "\\bin\\xdgc\\MySql.Data.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MySql.Data.dll", true);
                            }

                        }
                        
                        if (File.Exists(dllfilepath + "\\bin\\xdgc\\Mono.Data.Sqlite.dll"))
                        {
                            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Mono.Data.Sqlite.dll"))
                            {
                                File.Copy(dllfilepath + "\\bin\\xdgc\\Mono.Data.Sqlite.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Mono.Data.Sqlite.dll", true);
                            }
                            else
                            {
                                if (!FileIsLocked(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Mono.Data.Sqlite.dll"))
                                    File.Copy(dllfilepath + "\\bin\\xdgc\\Mono.Data.Sqlite.dll", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Mono.Data.Sqlite.dll", true);
                            }

                        }
                    }
                    catch (Exception) {

                        // Any exception from the existence checks or copies is rethrown unchanged.
                        // A copy failure therefore reaches the caller as an exception, not as a
                        // false return with sMsg set, and cXD.pInitAPI is not reached.
                        throw;
                    }

                    // PeopleNet
                    return cXD.pInitAPI(ref sMsg);

                default:
                    return true;
            }
        }

        /// <summary>
        /// Reports whether a file is held open elsewhere by trying to open it for reading with
        /// FileShare.None. Any IOException, such as a sharing violation, counts as locked. Other
        /// exception types are not caught and reach the caller. FileMode.OpenOrCreate would create
        /// an empty file if the path did not exist, but the callers above only test paths they have
        /// already seen exist.
        /// </summary>
        public bool FileIsLocked(string strFullFileName)
        {
            bool blnReturn = false;
            try
            {
                FileStream fs = File.Open(strFullFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                // The handle is closed right away, so the check itself does not keep the file
                // locked for the copy that follows.
                fs.Close();
            }
            catch (IOException)
            {
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Releases the ERP API that pToPCERP_InitAPI loaded, chosen by the same ERP code and
        /// version checks. MSDynamics, Eticadata versions other than "3", and any code with no case
        /// do nothing. sMsg is always returned empty.
        /// </summary>
        void pToPCERP_UnloadAPI(out string sMsg)
        {
            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1": //Human

                    cArtsoft.pDisposeAPI();

                    break;

                case "2": //Eticadata

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19
                            cEticadata19.pDisposeAPI();
                            break;
                    }

                    break;

                case "4": //Sage

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "2": // SAGE B1
                            cSAGEBusiness.pDisposeAPI();
                            break;

                        default: // SAGE100C - SAGE200C - SAGE1000C
                            cSage100c.pDisposeAPI();
                            break;
                    }
                    break;

                case "7": //MSDynamics

                    break;

                case "9": //Primavera

                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        // Primavera ErpBS8k
                        MSSPrimavera9.cPrimavera.pDisposeAPI();
                    }
                    else
                    {
                        // Primavera ErpBS10 e 11
                        MSSPrimavera10.cPrimavera.pDisposeAPI();
                    }

                    break;

                case "14": //Sage50C

                    // Sage 50C
                    cSage50c.pDisposeAPI();
                    break;

                case "12": //Sage Retail

                    // SageRetail
                    cSageRetail.pDisposeAPI();
                    break;

                case "15": // PeopleNet

                    cXD.pDisposeAPI();
                    break;
            }
        }

        /// <summary>
        /// Sends one customer or supplier row to the configured ERP and returns its success, with
        /// any error text in sMsg. For most ERPs, a "CLITIP" value of "F" sends the row to the
        /// supplier routine, and any other value sends it to the customer routine. The Sendys and
        /// PeopleNet helpers get the row with no such split. The extra arguments differ by ERP:
        /// Human customers get the ODBC ERP database, while Primavera and PeopleNet get
        /// Drv_Database and the product version.
        /// </summary>
        bool pToPCERP_IntegraCli(DataRow dtItem, out string sMsg)
        {
            string sStatement = "";
            string sQuery;
            int i;

            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1": //Human

                    if (dtItem["CLITIP"].ToString() != "F")
                        return cArtsoft.pCliente(dtItem, cDatabase.drCurrentSalesman, cDatabase.ERP_OdbcDatabase, ref sMsg);
                    else
                        return cArtsoft.pFornecedor(dtItem, cDatabase.drCurrentSalesman, ref sMsg);

                case "2": //Eticadata

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19

                            // For Eticadata 19 only, "P" rows are skipped and count as success,
                            // while rows that are neither "F" nor "P" go to the customer routine.
                            if (dtItem["CLITIP"].ToString() == "F")
                                return cEticadata19.pFornecedor(dtItem, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                            else if (dtItem["CLITIP"].ToString() == "P")
                                return true;
                            else
                                return cEticadata19.pCliente(dtItem, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);

                        default:

                            return true;
                    }


                case "4": //Sage

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "2": // SAGE B1

                            if (dtItem["CLITIP"].ToString() != "F")
                                return cSAGEBusiness.pCliente(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                            else
                                return cSAGEBusiness.pFornecedor(dtItem, cDatabase.drCurrentSalesman, ref sMsg);

                        default: // SAGE100C - SAGE200C - SAGE1000C

                            if (dtItem["CLITIP"].ToString() != "F")
                                return cSage100c.pCliente(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                            else
                                return cSage100c.pFornecedor(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                    }

                case "7": //MSDynamics

                    return true;

                case "9": //Primavera

                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        if (dtItem["CLITIP"].ToString() != "F")
                            return MSSPrimavera9.cPrimavera.pCliente(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        else
                            return MSSPrimavera9.cPrimavera.pFornecedor(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }
                    else
                    {
                        if (dtItem["CLITIP"].ToString() != "F")
                            return MSSPrimavera10.cPrimavera.pCliente(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                        else
                            return MSSPrimavera10.cPrimavera.pFornecedor(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }

                case "11":

                    // Sage X3 returns SQL text, not a result. An empty string means the helper
                    // produced nothing to run, and the method returns false with whatever message
                    // pCliente left in sMsg.
                    sQuery = cSageX3.pCliente(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                    if (sQuery == "")
                        return false;


                    // The statements are taken one by one as 1-based pieces of sQuery split on
                    // cStrings.sMSSSEP. The loop ends at the first piece that comes back empty.
                    i = 1;
                    sStatement = cStrings.sysExtractString(sQuery, i, cStrings.sMSSSEP);

                    // All statements for the row run in a single ERP transaction, so a failure
                    // part-way leaves none of the earlier statements applied. BeginTransaction
                    // writes sMsg through its out parameter, replacing any text pCliente set.
                    if (!cDatabase.ERP_BeginTransaction(out sMsg))
                        return false;

                    while (sStatement != "")
                    {
                        if (!cDatabase.ERP_RunQryNoResult(sStatement, ref sMsg))
                        {
                            // On the first failing statement, the transaction is rolled back and
                            // the method returns false with the error in sMsg. The remaining
                            // statements are not run.
                            cDatabase.ERP_RollBackTransaction();
                            return false;
                        }

                        i++;
                        sStatement = cStrings.sysExtractString(sQuery, i, cStrings.sMSSSEP);
                    }

                    if (!cDatabase.ERP_CommitTransaction(out sMsg))
                    {
                        // A failed commit also triggers a rollback before false is returned, so
                        // the transaction is not left open.
                        cDatabase.ERP_RollBackTransaction();
                        return false;
                    }

                    return true;

                case "13":

                    // Sendys
                    return cSendys.pCliente(dtItem, cDatabase.drCurrentSalesman, ref sMsg);

                case "14": //Sage50C

                    if (dtItem["CLITIP"].ToString() != "F")
                        return cSage50c.pCliente(dtItem, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);
                    else
                        return cSage50c.pFornecedor(dtItem, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);

                case "12": //SageRetail

                    if (dtItem["CLITIP"].ToString() != "F")
                        return cSageRetail.pCliente(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                    else
                        return cSageRetail.pFornecedor(dtItem, cDatabase.drCurrentSalesman, ref sMsg);

                case "15": //PeopleNet

                    return cXD.pCliente(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);

                default:

                    return true;
            }
        }

        /// <summary>
        /// Sends a delivery-place row to the ERP. Only Primavera, Eticadata 19 and PeopleNet have a
        /// routine for this. Every other ERP code or Eticadata version returns true with an empty
        /// message.
        /// </summary>
        bool pToPCERP_IntegraMor(DataRow dtItem, out string sMsg)
        {
            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "9": //Primavera

                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        return MSSPrimavera9.cPrimavera.pLocaisEntrega(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }
                    else
                    {
                        return MSSPrimavera10.cPrimavera.pLocaisEntrega(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }

                case "2": //Eticadata

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19

                            return cEticadata19.pLocaisEntrega(dtItem, cDatabase.drCurrentSalesman, sMSSProductVersion, ref sMsg);

                        default:

                            return true;
                    }

                case "15": //PeopleNet

                    return cXD.pLocaisEntrega(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);

                default:

                    return true;
            }
        }

        /// <summary>
        /// Sends a contact row to the ERP, for the same three ERPs as delivery places. The
        /// Eticadata 19 routine is the only one called without the current salesman row.
        /// </summary>
        bool pToPCERP_IntegraCNT(DataRow dtItem, out string sMsg)
        {
            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "9": //Primavera

                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        return MSSPrimavera9.cPrimavera.pContactos(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }
                    else
                    {
                        return MSSPrimavera10.cPrimavera.pContactos(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }

                case "2": //Eticadata

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19

                            return cEticadata19.pContactos(dtItem, sMSSProductVersion, ref sMsg);

                        default:

                            return true;
                    }

                case "15": //PeopleNet

                    return cXD.pContactos(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);

                default:

                    return true;
            }
        }

        /// <summary>
        /// Sends a daily record row, which only Sage X3 (code "11") handles. cSageX3.pMSDIA returns
        /// separator-joined SQL, which is run in one ERP transaction in the same way as the Sage X3
        /// branch of pToPCERP_IntegraCli. Every other ERP returns true.
        /// </summary>
        bool pToPCERP_IntegraDia(DataRow dtItem, out string sMsg)
        {
            string sStatement = "";
            string sQuery;
            int i;

            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "11":

                    // As with customers, an empty query makes the method return false with the
                    // helper's message.
                    sQuery = cSageX3.pMSDIA(dtItem, cDatabase.drCurrentSalesman, ref sMsg);
                    if (sQuery == "")
                        return false;


                    i = 1;
                    sStatement = cStrings.sysExtractString(sQuery, i, cStrings.sMSSSEP);

                    // The statements run inside one transaction, so any failed statement or failed
                    // commit rolls back the whole batch below.
                    if (!cDatabase.ERP_BeginTransaction(out sMsg))
                        return false;

                    while (sStatement != "")
                    {
                        if (!cDatabase.ERP_RunQryNoResult(sStatement, ref sMsg))
                        {
                            cDatabase.ERP_RollBackTransaction();
                            return false;
                        }

                        i++;
                        sStatement = cStrings.sysExtractString(sQuery, i, cStrings.sMSSSEP);
                    }

                    if (!cDatabase.ERP_CommitTransaction(out sMsg))
                    {
                        cDatabase.ERP_RollBackTransaction();
                        return false;
                    }

                    return true;

                default:

                    return true;
            }
        }

        /// <summary>
        /// Sends an expense row to the ERP. Only Eticadata 19 and Primavera create anything. Each
        /// of them can be turned off by its own parameter, in which case it returns true. The
        /// explicit Human, Sage, Phc and MSDynamics cases return true just as the default does.
        /// </summary>
        bool pToPCERP_IntegraDespesa(DataRow dtItem, out string sMsg)
        {
            sMsg = "";

            switch (cDatabase.pGetParValue("CFGERPCode"))
            {
                case "1": //Human
                    return true;

                case "2": //Eticadata

                    // The Eticadata switch-off is read from "CFGNaoIntegraDespesasETI" and tested
                    // before the version, so a value of "1" skips expenses for every Eticadata
                    // version.
                    if (cDatabase.pGetParValue("CFGNaoIntegraDespesasETI") == "1")
                        return true;

                    switch (cDatabase.pGetParValue("CFGVersion_Number"))
                    {
                        case "3": // Eticadata 19

                            // Only the Eticadata routine is given the "CFGMoedaDefault" parameter
                            // value as an extra argument.
                            return cEticadata19.pDespesa(dtItem, cDatabase.drCurrentSalesman, cDatabase.pGetParValue("CFGMoedaDefault"), sMSSProductVersion, ref sMsg);

                        default:

                            return true;
                    }

                case "4": //Sage

                    return true;

                case "5": //Phc

                    return true;

                case "7": //MSDynamics

                    return true;

                case "9": //Primavera

                    // Primavera has its own switch-off parameter, "CFGNaoIntegraDespesas". When it
                    // is "1", no expense document is created, even though true is returned.
                    if (cDatabase.pGetParValue("CFGNaoIntegraDespesas") == "1")
                        return true;

                    if (cDatabase.pGetParValue("CFGVersion_Number") == "2")
                    {
                        return MSSPrimavera9.cPrimavera.pDocDespesa(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }
                    else
                    {
                        return MSSPrimavera10.cPrimavera.pDocDespesa(dtItem, cDatabase.drCurrentSalesman, cDatabase.Drv_Database, sMSSProductVersion, ref sMsg);
                    }

                default:

                    return true;
            }
        }

        #endregion

        #region VALIDACAO

        #endregion


    }
}
