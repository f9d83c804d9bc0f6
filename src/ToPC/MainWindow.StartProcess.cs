/*
 * Processes the transfer files pending for one terminal or MyMSS user. It first reads the start
 * arguments and resolves user, salesman and terminal, then calls MyEnterCriticalSection with a
 * named string, connects and checks the licence and API path before handling each file in turn.
 * For every file it makes a backup copy and loads the file into TRFDataSet as fixed TRF or as SDF.
 * It then hands the data to the MyMSS transfer or to the ERP routine chosen by CFGERPCode, may
 * load it again for the standard database, deletes or keeps the source, and runs the numbered
 * CFGSQLToPC extra commands. State is shared through cDatabase statics and MainWindow fields such
 * as sLogStamp, bMYMSS, bIsRetryingToPC, TRFDataSet and iErroLogs, and failures go through
 * cDriver.pAddLog, cDatabase.iErrorCode and pEndProcess.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Data;

using MSSDatabase;
using MSSDriver;
using MSSDUtils;

namespace ToPC
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable path at index 0, so sArrArgs[2] is
        /// the caller's second argument and sArrArgs[5] its fifth. Direct exit codes used here are
        /// 1 for bad start parameters, 0 when no user or salesman is found, and 2 when the terminal
        /// salesman or the start log fails. Most later failures set iErrorCode instead (2 for load
        /// or licence, 13 for the API path, 3 for extra commands, 666 for delete) and call
        /// pEndProcess.
        /// </summary>
        private void pStartProcess()
        {
            //Defenir qual a cor a escrever no log. Aqui se quisermos ter uma verbose maior basta pôr os valores de "Information" e "Critical" a true(serão escritos mais coisas no log
            cDatabase.iLogOrder = 0;
            // This is the default log mask for a normal run. The MYMSS argument drops Diagnostic,
            // RETRY_TOPC swaps Diagnostic for Information, and the MyMSS ERP branch sets this full
            // mask again.
            cDatabase.iLogType = cDatabase.LogTypes.Critical | cDatabase.LogTypes.Error | cDatabase.LogTypes.Warning | cDatabase.LogTypes.Diagnostic;
            // iNTimesToPC counts how often this method has run in the process. From the second run
            // on, the log stamp is nudged so that the new run's log entries and backup names
            // differ from the previous run's.
            cDatabase.iNTimesToPC++;

            // This is the name handed to MyEnterCriticalSection. It is turned into an unmanaged
            // string only after the user has been resolved and before any configuration is loaded.
            string sMutexName = "MSSDRIVERV4_TOPC";
            int iRetVal = 0;
            string sRetVal = "";
            string sSQLExtra;
            string sFileProcessed;
            string sBackupFile;

            string[] sArrArgs = Environment.GetCommandLineArgs();

            //Obter loja e terminal
            try
            {
                // sLogStamp keys every log entry of this run and is part of the fixed-format
                // backup file names, so it must be set before any pAddLog call.
                sLogStamp = cConversions.sysDateToStringStamp(DateTime.Now, false);

                if (cDatabase.iNTimesToPC > 1)          //So for a ser processado de novo (Caso de sincronização já esteja em execução)
                {
                    // Número de milisegundos só tem 2 casas, é necessário aumentar para percistir.
                    int iMS10 = int.Parse(sLogStamp.Substring(15, 1)); //Encontrar a casa das dezenas do milisegundo, podenos ter de incrementar o seguinte.
                    int iMS100 = int.Parse(sLogStamp.Substring(14, 1));
                    // The digit at index 15 is incremented with a carry into the digit at index
                    // 14, so a stamp ending in 37 becomes 38 and one ending in 39 becomes 40. Only
                    // the first 14 characters are kept before the two digits, so anything after
                    // index 15 is dropped. If index 14 already holds 9 when a carry happens, it
                    // becomes 10 and the stamp grows by one character.
                    if (iMS10 == 9) //A casa das dezenas no máximo é igual a 9, caso tivermos em 9, temos de incrementar a das centenas por forma a evitar nomeação dupla
                    {
                        iMS10 = 0;//Colocar a zero
                        iMS100++; //Incrementar Centenas
                    }
                    else
                        iMS10++;//Incrementar Dezenas

                    //Update do sLogStamp
                    sLogStamp = cStrings.sysLeft(sLogStamp, 14) + iMS100.ToString() + iMS10.ToString();
                }

                // A missing or non-numeric argument makes int.Parse throw. That lands in the catch
                // below, which writes ErrMsg_WrongStartParam and exits with code 1.
                cDatabase.iSyncTerminal = int.Parse(sArrArgs[2]);

                sMSSProductVersion = "MS51"; //Versão
                // The user argument is optional. Without it sUser keeps any value it already had,
                // and an empty user stops the run right after this try block.
                if (sArrArgs.Length > 5)
                {
                    cDatabase.sUser = sArrArgs[5];
                }
                if (cStrings.sysLeft(sMSSProductVersion, 2) == "ML") //Versão Lite
                    sMSSProductVersion = sMSSProductVersion.Replace("ML", "MS");

                // Descobrir se estamos a sincronizar com o MyMSS
                foreach (string sParam in sArrArgs)
                {
                    // bMYMSS is reassigned for every argument, so only the break keeps it true
                    // once an argument equals MYMSS. With no match it ends false.
                    bMYMSS = sParam == "MYMSS";
                    if (bMYMSS)
                    {
                        cDatabase.iLogType = cDatabase.LogTypes.Critical | cDatabase.LogTypes.Error | cDatabase.LogTypes.Warning;
                        break;
                    }
                }

                foreach (string sParam in sArrArgs)
                {
                    // Both flags are reassigned for each argument, and the loop stops at the first
                    // argument equal to either word, so at most one of them ends true. When
                    // RETRY_TOPC is found, its log mask replaces any mask chosen for MYMSS.
                    bIsRetryingToPC = sParam == "RETRY_TOPC";
                    bTestEmail = sParam == "TEST_EMAIL";
                    if (bIsRetryingToPC)
                    {
                        cDatabase.iLogType = cDatabase.LogTypes.Critical | cDatabase.LogTypes.Error | cDatabase.LogTypes.Warning | cDatabase.LogTypes.Information;
                        break;
                    }
                    if (bTestEmail)
                    {
                        break;
                    }
                }
                //Obter/Atribuir  Terminal Destino e Utilizador Destino
                if (bToPCMyMSSERP)
                {
                    // When bToPCMyMSSERP is set, bMYMSS is forced off and the destination terminal
                    // and user come from the fields or, when those are unset, from MSTEM defaults.
                    // Every exception thrown in this branch ends in the catch below with exit code
                    // 1.
                    bMYMSS = false;
                    if (iTerminalDestino == 0)
                    {
                        // TERDFT in MSTEM supplies the default destination terminal. Error text
                        // returned in sRetVal is rethrown, and a missing row or a value that
                        // converts to 0 is rejected just below.
                        DataTable dtbTEM = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'TERDFT'", out sRetVal);
                        if (sRetVal != "")
                            throw new Exception(sRetVal);

                        if (dtbTEM != null && dtbTEM.Rows.Count > 0)
                        {
                            iTerminalDestino = cConversions.sysStringToInt(dtbTEM.Rows[0][0].ToString());
                        }

                        if (iTerminalDestino == 0)
                            throw new Exception("Tem de ter um terminal destino, verifique as configurações");
                    }

                    //Obter os dados de sincronização 
                    cDatabase.iSyncTerminal = iTerminalDestino;
                    // With no destination user, the default salesman code VNDDFT is read first and
                    // then mapped to a login through MSUSR.
                    if (sUserDestino == "")
                    {
                        //Recuperar o Código de vendedor que vai para o log para sabermos que foi um MYMSS
                        DataTable dtbTEM = cDatabase.BO_RunQryWithResult("SELECT TEMVAL FROM MSTEM WHERE TEMPAR = 'VNDDFT'", out sRetVal);
                        if (sRetVal != "")
                            throw new Exception(sRetVal);
                        if (dtbTEM != null && dtbTEM.Rows.Count > 0)
                        {
                            sUserDestino = dtbTEM.Rows[0][0].ToString();
                        }
                        if (sUserDestino == "")
                            throw new Exception("Código de vendedor não pode ser vazio, verifique os dados do cliente e as configurações");

                        //Converter o Codigo de Vendedor no utilizador para 'Comparar' (Equivalente a um LIMIT 1)
                        dtbTEM = cDatabase.BO_RunQryWithResult("select TOP 1 USRUSR, USRACL from MSUSR WHERE USRVND = " + cStrings.sysQuotedStr(sUserDestino), out sRetVal);
                        if (sRetVal != "")
                            throw new Exception(sRetVal);

                        // Only the first MSUSR row whose USRVND matches is used. When no row
                        // matches, sUserDestino keeps the salesman code itself, and that value
                        // becomes cDatabase.sUser.
                        if (dtbTEM != null && dtbTEM.Rows.Count > 0)
                        {
                            sUserDestino = dtbTEM.Rows[0][0].ToString();
                        }
                    }

                    //Atribuir o utilizador a cDatabase (para depois ir buscar o trimestre)
                    cDatabase.sUser = sUserDestino;
                    // The mask is set again so that this branch runs with Diagnostic on, whatever
                    // the MYMSS or RETRY_TOPC arguments chose.
                    cDatabase.iLogType = cDatabase.LogTypes.Critical | cDatabase.LogTypes.Error | cDatabase.LogTypes.Warning | cDatabase.LogTypes.Diagnostic;
                }
            }
            catch (Exception e)
            {
                // Any failure in argument parsing or in the default lookups ends the process with
                // code 1, after the message is written through the ErrMsg_WrongStartParam format.
                cDatabase.pWriteException(String.Format(GetResourceString("ErrMsg_WrongStartParam"), e.Message));
                Environment.Exit(1);
            }

            // sUser comes from the fifth argument or from the MyMSS ERP defaults. Without it the
            // process exits with code 0 before connecting.
            if (cDatabase.sUser == null || cDatabase.sUser == "")
            {
                cDatabase.pWriteException("Sem utilizador!");
                Environment.Exit(0);
            }

            // The ini file is looked for next to the running assembly, not in the working
            // directory. Its CUSTOMIZATION value is stored in sCustomization.
            string sIniPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\MSS_DriverCfg.ini";
            sCustomization = cIniFile.sysIniReadValue(sIniPath, "CONFIG", "CUSTOMIZATION");

            //Sistema
            IntPtr mutexConn = cConversions.sysStringToPointer(sMutexName);
            // The result is kept in iRetVal and passed to every pEndProcess call in this method.
            // The unmanaged name buffer is freed on the process heap right after this call, so
            // mutexConn must not be used afterwards.
            iRetVal = MyEnterCriticalSection(mutexConn);
            cConversions.HeapFree(cConversions.GetProcessHeap(), 0, mutexConn);

            // Every pGetParValue read later in the method depends on the configurations loaded by
            // this call.
            if (!pConnectAndLoadConfigurations())
                pEndProcess(iRetVal);

            // The TEST_EMAIL argument only sends the e-mail after connecting and then calls
            // pEndProcess, before any salesman or file work.
            if (bTestEmail)
            {
                SendEmailMsg(null);
                pEndProcess(iRetVal);
            }

            //Obter dados do vendedor
            if (!bMYMSS) cDatabase.sSalesMan = cDriver.pGetCodeCurrentSalesmanBY(ref sRetVal);
            // && binds tighter than ||, so this reads as any error text, or an empty salesman in a
            // non-MyMSS run. Example: a non-MyMSS run with sRetVal "" and sSalesMan "" logs the
            // user-without-salesman message and exits with code 0, while a MyMSS run with an empty
            // salesman goes on.
            if (sRetVal != "" || (cDatabase.sSalesMan == null || cDatabase.sSalesMan == "") && !bMYMSS)
            {
                if (sRetVal != "")
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, sRetVal, "", "", cDatabase.LogStatus.eNew, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                else
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "Vendedor não configurado para o user " + cDatabase.sUser + "!", "", "", cDatabase.LogStatus.eNew, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);

                // pAddLog takes sRetVal by ref and overwrites it, so this test checks the log
                // write itself, not the earlier lookup error. The same pattern follows every
                // pAddLog call below.
                if (sRetVal != "")
                    cDatabase.pWriteException(sRetVal);

                Environment.Exit(0);
            }

            if (!bMYMSS)
            {
                //Verificar permissão da terminal e a questão do sLogStamp
                cDatabase.drCurrentSalesman = cDriver.pGetCurrentSalesmanByTerm(ref sRetVal);
                if (cDatabase.drCurrentSalesman == null || sRetVal != "")
                {
                    cDatabase.pWriteException(sRetVal);
                    Environment.Exit(2);
                }
            }

            //Modulo Vendor
            if (!bIsRetryingToPC)
            {
                // Retry runs skip both the usage log and the start log. The sRetVal set by
                // pAddVendLog is overwritten by the following pAddLog, so the exit check below
                // tests the start-log write.
                cDriver.pAddVendLog(sLogStamp, cDatabase.LogStatus.eNew, cDatabase.iLogType, ref sRetVal);  //Guardar log de utilização no modulo vendor
                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                    String.Format(GetResourceString("InfMsg_ToPCStart"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()),
                    "", "", cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);

                if (sRetVal != "")
                {
                    cDatabase.pWriteException(sRetVal);
                    Environment.Exit(2);
                }
            }

            //Passar para memoria as condições de arranque
            IntPtr szMISPath = Marshal.StringToHGlobalUni(cDatabase.MISPath);
            IntPtr szKeyProduct = Marshal.StringToHGlobalUni("MSSD");
            // MyMSS runs skip the licence check, and so do CFGERPCode values 8, 6, 10 and 11.
            if (!bMYMSS)
            {
                //Verificar Licença
                if (cDatabase.pGetParValue("CFGERPCode") != "8" && cDatabase.pGetParValue("CFGERPCode") != "6" && cDatabase.pGetParValue("CFGERPCode") != "10" && cDatabase.pGetParValue("CFGERPCode") != "11")
                {
                    // CheckProduct is tried first with 1. Only when that returns 0 is the sync
                    // terminal tried, and only if that also returns 0 is the run stopped with
                    // iErrorCode 2.
                    if (CheckProduct(szKeyProduct, 1, szMISPath) == 0)  //Caso não exista licença para gravar na global
                    {
                        if (CheckProduct(szKeyProduct, cDatabase.iSyncTerminal, szMISPath) == 0)
                        {
                            // In retry runs the literal RETRY_TOPC takes the message slot and the
                            // real message moves to the next argument. Most error logs in this
                            // method use the same swap.
                            if (!bIsRetryingToPC)
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                                    String.Format(GetResourceString("ErrMsg_NoLicense"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()),
                                    "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                            else
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                                    "RETRY_TOPC",
                                    String.Format(GetResourceString("ErrMsg_NoLicense"), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()),
                                    "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                            if (sRetVal != "")
                            {
                                // A failed log write forces CFGStopOnError to 1, so later checks
                                // that test CFGStopOnError together with iErrorCode will call
                                // pEndProcess.
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sRetVal);
                            }

                            cDatabase.iErrorCode = 2;
                            pEndProcess(iRetVal);
                        }
                    }
                }
            }

            //Carregar configurações
            sTerFolder = cDatabase.SyncroPath;
            // MyMSS folders are SyncroPath + "_MYMSS\" + user, and others use a four-digit
            // terminal number, so terminal 7 gives SyncroPath + "\TR0007". The ToPC\Backup folder
            // below it receives the backups.
            if (bMYMSS) sTerFolder = sTerFolder + "_MYMSS\\" + cDatabase.sUser;
            else sTerFolder = sTerFolder + "\\TR" + cDatabase.iSyncTerminal.ToString("D4");

            // The API folder is only checked for non-MyMSS runs whose CFGERPCode is not 3, 6, 8,
            // 10, 11 or 13. An empty CFGPathAPI stops the run with iErrorCode 13.
            if (!bMYMSS && cDatabase.pGetParValue("CFGERPCode") != "3" && cDatabase.pGetParValue("CFGERPCode") != "6" && cDatabase.pGetParValue("CFGERPCode") != "8" && cDatabase.pGetParValue("CFGERPCode") != "10"
             && cDatabase.pGetParValue("CFGERPCode") != "11" && cDatabase.pGetParValue("CFGERPCode") != "13")
            {
                if (cDatabase.pGetParValue("CFGPathAPI") == "")
                {
                    if (!bIsRetryingToPC)
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_APIPathError"), "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                    else
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", GetResourceString("ErrMsg_APIPathError"), "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                    if (sRetVal != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sRetVal);
                    }

                    cDatabase.iErrorCode = 13;
                    pEndProcess(iRetVal);
                }
                else
                {
                    // A CFGPathAPI that is set but is not an existing directory gets the same
                    // error and the same code 13 as an empty one.
                    if (!Directory.Exists(cDatabase.pGetParValue("CFGPathAPI")))
                    {
                        if (!bIsRetryingToPC)
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_APIPathError"), "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        else
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", GetResourceString("ErrMsg_APIPathError"), "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        if (sRetVal != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sRetVal);
                        }

                        cDatabase.iErrorCode = 13;
                        pEndProcess(iRetVal);
                    }
                }
            }

            //Preencher ficheiros a processar
            string[] sArrFiletoProcess = pLoadFilesToProcess();

            if (sArrFiletoProcess.Length == 0)
                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("InfMsg_NoTRFToProcess"), "", "", cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);

            int iFile = 1;
            sFileProcessed = "";
            sBackupFile = "";

            // The backup folder is created once before the loop, because every file is copied
            // there before it is loaded.
            if (!System.IO.Directory.Exists(sTerFolder + "\\ToPC\\Backup"))
                System.IO.Directory.CreateDirectory(sTerFolder + "\\ToPC\\Backup");
            // bFixFormat is set per file from its extension. It is read again by the
            // standard-database reload and by the close step later in the same pass.
            bool bFixFormat = false;
            // iFile is 1-based: it indexes the array as iFile - 1 and also numbers the
            // fixed-format backups.
            while (iFile <= sArrFiletoProcess.Length)
            {
                sFileProcessed = sArrFiletoProcess[iFile - 1];
                // sBackupFile is reset to the folder for each file before a name is appended.
                sBackupFile = sTerFolder + "\\ToPC\\Backup\\";
                if (!bIsRetryingToPC)
                {
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                        String.Format(GetResourceString("InfMsg_ReadTRF"), Path.GetFileName(sFileProcessed)),
                        "", "", cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                    if (sRetVal != "")
                    {
                        cDatabase.pSetParValue("CFGStopOnError", "1");
                        cDatabase.pWriteException(sRetVal);
                    }
                }

                if ((System.IO.Path.GetExtension(sFileProcessed).ToUpper()) == ".TXT")
                {
                    // A .TXT file is treated as fixed format, and its backup name is built from
                    // the stamp and the file index. For stamp S and the third file the name is
                    // _TRF_B_A_S_3.TXT. File.Copy without overwrite throws if the target exists,
                    // and the stamp plus index make the name differ for each file of a run.
                    sBackupFile += "_TRF_B_A_" + sLogStamp + "_" + iFile.ToString() + ".TXT";
                    bFixFormat = true; //Caso seja .TXT, significa que é FIX, assim sendo, se tivermos sucesso, guardamos o ficheiro intacto no backup e depois
                }                      //nomeamos o TRF_B_A também como .TXT, assim por diante a informação não se perde e todos os ficheiros tem as mesmas características.
                else
                {
                    // Files of any other extension keep their own name in the backup folder.
                    sBackupFile += Path.GetFileName(sFileProcessed);
                    bFixFormat = false;
                }

                if (bFixFormat) System.IO.File.Copy(sFileProcessed, sBackupFile); //Caso seja Fix, significa que este ja vai renomeado e por isso podemos guardar em backup sem ter problemas
                else
                {
                    // An existing backup of the same name is left as it is, so the first copy is
                    // kept and a later file with that name is not backed up again.
                    if (!System.IO.File.Exists(sBackupFile)) //Apenas se não existir.
                        System.IO.File.Copy(sFileProcessed, sBackupFile); //Guardar ficheiro em backup
                }

                // A file named TRF_B_A.TXT, in any letter case, is renamed to _TRF_B_A.TXT before
                // loading. sFileProcessed follows the rename, so the later delete acts on the
                // renamed file.
                if (Path.GetFileName(sFileProcessed).ToUpper() == "TRF_B_A.TXT")//Renomear Ficheiros
                {
                    cUtils.sysRenameFile(sFileProcessed, sFileProcessed.Replace("TRF_B_A.TXT", "_TRF_B_A.TXT"));
                    sFileProcessed = sFileProcessed.Replace("TRF_B_A.TXT", "_TRF_B_A.TXT");
                }

                //Carregar o SDF/TRF

                if (bFixFormat) //Caso o ficheiro seja inicializado na terminal como multi formatos, assume-se que será  Fix, caso contrário, será sempre variable 
                {
                    // pLoadTRF gets no path, unlike pLoadSDF, which is given sFileProcessed. The
                    // second argument is false here and bLoadAfterERP in the standard-database
                    // reload. A load failure is logged with the loader's message, sets iErrorCode
                    // 2 and calls pEndProcess.
                    if (!pLoadTRF(out sRetVal, false))//Carregar os dados para o dataset
                    {
                        if (!bIsRetryingToPC)
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        else
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        if (sRetVal != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sRetVal);
                        }

                        cDatabase.iErrorCode = 2;
                        pEndProcess(iRetVal);
                    }
                }
                else
                {
                    if (!pLoadSDF(sFileProcessed, out sRetVal, false))//Carregar os dados para o dataset
                    {
                        if (!bIsRetryingToPC)
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        else
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        if (sRetVal != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sRetVal);
                        }

                        cDatabase.iErrorCode = 2;
                        pEndProcess(iRetVal);
                    }
                }

                // A dataset with no tables means nothing was loaded. Such files only get an
                // InfMsg_NoDataToProcess entry, but the standard-database step, the delete and the
                // extra commands still run for them.
                if (TRFDataSet.Tables.Count > 0)
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                        GetResourceString("InfMsg_ProcessInfo"),
                        "", "", cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        if (sRetVal != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sRetVal);
                        }
                    }

                    // MyMSS runs send the data through SyncTransferToPc, with a destination
                    // terminal worked out from MSTEM again for each file.
                    if (bMYMSS)
                    {
                        #region MYMSS

                        // One query returns the four MSTEM parameters. Each row also carries the
                        // per-user TERDESTU value for sUser, or '-1' when that user has none.
                        DataTable dtbMyMSS = cDatabase.BO_RunQryWithResult("SELECT TEMPAR, TEMVAL, ISNULL((SELECT T2.TEMVAL FROM MSTEM T2 WHERE T2.TEMUSM = " +
                                                                    cStrings.sysQuotedStr(cDatabase.sUser) + " AND T2.TEMPAR = 'TERDESTU'),'-1') AS 'TERDESTU' " +
                                                                    "FROM MSTEM WHERE TEMPAR IN('TERDFT', 'TERDEST', 'TPDDEST', 'TPDMYM')", out sRetVal);
                        if (sRetVal != "")
                            throw new Exception(sRetVal);

                        if (dtbMyMSS != null && dtbMyMSS.Rows.Count > 0)
                        {
                            foreach (DataRow dtr in dtbMyMSS.Rows)
                            {
                                // TEMDESTU is copied from every row, and the subquery gives every
                                // row the same value. When the query returns no rows, these fields
                                // keep whatever they held from before.
                                TEMDESTU = dtr[2].ToString();

                                switch (dtr[0].ToString())
                                {
                                    case "TERDFT":
                                        TEMDFT = dtr[1].ToString();
                                        break;
                                    case "TERDEST":
                                        TEMDEST = dtr[1].ToString();
                                        break;
                                    case "TPDDEST":
                                        TPDDEST = dtr[1].ToString();
                                        break;
                                    case "TPDMYM":
                                        TPDMYM = dtr[1].ToString();
                                        break;

                                }
                            }
                        }

                        // A per-user TERDESTU wins over the other settings. Otherwise TERDEST "V"
                        // gives -99 and any other value uses TERDFT. Example: TERDESTU '12' gives
                        // 12 whatever the other settings are, and TERDESTU '-1' with TERDEST 'V'
                        // gives -99.
                        if (TEMDESTU != "-1") iTerminalDestino = cConversions.sysStringToInt(TEMDESTU);
                        else
                        {
                            if (TEMDEST == "V") iTerminalDestino = -99;
                            else iTerminalDestino = cConversions.sysStringToInt(TEMDFT);
                        }

                        // SyncTransferToPc receives the backup path, not the source path, and
                        // bToPCMyMSS is cleared after each MyMSS transfer.
                        SyncTransferToPc(sBackupFile);
                        cDatabase.bToPCMyMSS = false;

                        #endregion
                    }
                    else //Processar dados a enviar para a base de dados/file
                    {
                        // Codes 3 and 8 go through RunToPcBdsql with false, code 7 does nothing,
                        // and 1, 2, 4, 5, 9, 11, 12, 13, 14 and 15 use pProcessToPCERP_API. Codes
                        // 6, 10 or any other value match no case, so no ERP integration happens
                        // here. Every routine is given the backup path.
                        switch (cDatabase.pGetParValue("CFGERPCode"))
                        {
                            case "1":   //PRIMAVERA V9 TESTE
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "2":   //EXACT TESTE
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "3":   //SAGE
                                RunToPcBdsql(sBackupFile, false);
                                break;
                            case "4":   //SENDYS
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "5":   //ENABLE
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "7":   //GKM - IW ORACLE                            
                                break;
                            case "8":   //SAGE 50
                                RunToPcBdsql(sBackupFile, false);
                                break;
                            case "9":   //X3
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "11":   //XD
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "13":   //EticaData
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "14":
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "12":  //pgCOM
                                pProcessToPCERP_API(sBackupFile);
                                break;
                            case "15":  //CNS
                                pProcessToPCERP_API(sBackupFile);
                                break;
                        }

                        // An iErrorCode above 0 produces an ErrMsg_Integra log with status eNew
                        // outside retry runs. iErrorCode is not reset inside the loop, so a value
                        // left by an earlier file is also seen here.
                        if (cDatabase.iErrorCode > 0)
                        {
                            if (!bIsRetryingToPC)
                            {
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                                    GetResourceString("ErrMsg_Integra"), "", "", cDatabase.LogStatus.eNew,
                                    0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);

                                if (sRetVal != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sRetVal);
                                }
                            }
                        }

                        // The run is only stopped when CFGStopOnError is 1. Otherwise the
                        // standard-database step, the delete, the extra commands and the next
                        // files still run.
                        if (cDatabase.iErrorCode > 0 && cDatabase.pGetParValue("CFGStopOnError") == "1")
                            pEndProcess(iRetVal);
                    }
                }
                else
                {
                    if (!bIsRetryingToPC)
                    {
                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                        GetResourceString("InfMsg_NoDataToProcess"),
                        "", "", cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                        if (sRetVal != "")
                        {
                            cDatabase.pSetParValue("CFGStopOnError", "1");
                            cDatabase.pWriteException(sRetVal);
                        }
                    }
                }

                // This is a second pass into the standard database, for non-MyMSS runs with
                // CFGToPCUseDBStandard 1. For CFGERPCode 6 the data is not reloaded, so the
                // dataset from the first load is used.
                if (!bMYMSS && cDatabase.pGetParValue("CFGToPCUseDBStandard") == "1")
                {
                    //SQL Server Y
                    if (cDatabase.pGetParValue("CFGERPCode") != "6") //Em tipo 6 como é o TRF que vai para o ERP não podemos fazer isto.
                    {
                        // bLoadAfterERP is false for CFGERPCode 3, 8 and 10 and true otherwise.
                        // The loader uses it to choose the source of the reload.
                        bool bLoadAfterERP = false; //Carregar SDF usando TRF_B_A 
                        if (cDatabase.pGetParValue("CFGERPCode") != "3" && cDatabase.pGetParValue("CFGERPCode") != "8" && cDatabase.pGetParValue("CFGERPCode") != "10")
                            bLoadAfterERP = true; //Carregar SDF usando SDF

                        if (bFixFormat)
                        {
                            if (!pLoadTRF(out sRetVal, bLoadAfterERP))//Carregar os dados para o dataset
                            {
                                if (!bIsRetryingToPC)
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                        "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                        "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                if (sRetVal != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sRetVal);
                                }

                                cDatabase.iErrorCode = 2;
                                pEndProcess(iRetVal);
                            }
                        }
                        else
                        {
                            // The SDF database left open by the first load is closed before the
                            // file is loaded again.
                            if (cDatabase.Trf_Database.bConnected)
                                cDatabase.Trf_Database.CloseDatabase();
                            if (!pLoadSDF(sFileProcessed, out sRetVal, bLoadAfterERP))//Carregar os dados para o dataset
                            {
                                if (!bIsRetryingToPC)
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                        "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", String.Format(GetResourceString("ErrMsg_ReadTRF"), sRetVal),
                                        "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                if (sRetVal != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sRetVal);
                                }

                                cDatabase.iErrorCode = 2;
                                pEndProcess(iRetVal);
                            }
                        }
                    }

                    if (TRFDataSet.Tables.Count > 0)
                    {
                        // true marks this call as the standard-database run, unlike the false used
                        // by the CFGERPCode 3 and 8 branch of the ERP switch.
                        RunToPcBdsql(sBackupFile, true);

                        if (cDatabase.iErrorCode > 0)
                            if (!bIsRetryingToPC)
                            {
                                cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                                GetResourceString("ErrMsg_Integra"), "", "", cDatabase.LogStatus.eNew,
                                0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                if (sRetVal != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sRetVal);

                                    // iErroLogs is set only when the integration error could not
                                    // be logged. Nothing in this method sets it back to 0, and
                                    // while it is 1 no processed file is deleted.
                                    iErroLogs = 1;
                                }
                            }
                    }

                    // This is the same stop rule as after the ERP step: only an error code
                    // together with CFGStopOnError 1 calls pEndProcess.
                    if (cDatabase.iErrorCode > 0 && cDatabase.pGetParValue("CFGStopOnError") == "1")
                        pEndProcess(iRetVal);
                }

                if (!bFixFormat)
                {
                    // SDF data is held in Trf_Database, which is closed for each non-fixed file
                    // before the delete step. Fixed-format files skip this.
                    if (cDatabase.Trf_Database.bConnected)
                        cDatabase.Trf_Database.CloseDatabase();
                }

                try
                {
                    // With CFGManterToPC 0 the file is deleted only when iErrorCode and iErroLogs
                    // are both 0. Otherwise it is still deleted when CFGStopOnError is 0 and
                    // iErroLogs is 0, so CFGManterToPC 1 with CFGStopOnError 0 and iErrorCode 2
                    // still deletes. The backup copy stays in either case.
                    if (cDatabase.pGetParValue("CFGManterToPC") == "0" && cDatabase.iErrorCode == 0 && iErroLogs == 0)  //Eliminar ficheiro
                        System.IO.File.Delete(sFileProcessed); //Eliminar ficheiro
                    else if (cDatabase.pGetParValue("CFGStopOnError") == "0" && iErroLogs == 0)
                        System.IO.File.Delete(sFileProcessed);
                }
                catch (Exception)
                {
                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "Erro a eliminar o ficheiro " + Path.GetFileName(sFileProcessed),
                        "", "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                    // 666 marks a delete failure. Being above 0, it also counts as an error for
                    // every later test of iErrorCode.
                    cDatabase.iErrorCode = 666; //use this code only for erros relarted to file deletion
                    
                    if (sRetVal != "")
                        cDatabase.pWriteException(sRetVal);
                }

                if (!bMYMSS)
                {
                    //Variavel para verificar se fomos lidos pelo menos uma query do servidor
                    int iCounterSQLManager = 1;
                    // Extra commands are read from CFGSQLToPC01 upward for each processed file,
                    // and MyMSS runs skip them. The counter stops before 99, so at most 98 entries
                    // are read.
                    while (iCounterSQLManager < 99) //Para já tem 99 para ver como se irá comportar e ler do SQLManager processos até 99
                    {
                        // Variáveis para a correr um executável / script
                        string sStdError = "";
                        string sStdOutput = "";

                        //Preencher a string de conexão para poder comunicar com a BD
                        sSQLExtra = cDatabase.pGetParValue("CFGSQLToPC" + iCounterSQLManager.ToString("D2"));
                        //Alterar plicas por plicas dupla, dado o xml não aceitar as plicas simples assim no servidor tem de ser colocadas plicas duplas e são convertidas pela terminal
                        sSQLExtra = sSQLExtra.Replace("''", "'");
                        //Qry Leitura
                        sSQLExtra = sSQLExtra.Replace("[CLIFILSEP]", "'" + cDatabase.pGetParValue("CFGCliSeparator") + "'"); //Trocar o separador por algo dinamico
                        //Trocar o terminal na query
                        sSQLExtra = sSQLExtra.Replace("[TERMINALID]", cDatabase.iSyncTerminal.ToString()); //Trocar o terminal por algo dinamico

                        // Before this test, doubled quotes become single quotes, [CLIFILSEP]
                        // becomes the quoted CFGCliSeparator value and [TERMINALID] becomes the
                        // sync terminal number. The first entry whose part before "#" is empty
                        // ends the loop, so higher-numbered entries after a gap are never read.
                        if (cStrings.sysExtractString(sSQLExtra, 1, "#") == "")   //Se a query for vazia acaba o ciclo
                            break;

                        //Log antes do processamento
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp,
                            string.Format(GetResourceString("InfMsg_SQLExtraToPC"), iCounterSQLManager.ToString()), "", "", cDatabase.LogStatus.eInfo,
                            0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0); //Log tudo ok
                            if (sRetVal != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sRetVal);
                            }
                        }

                        //Obter o script a correr e atribuir a uma variavel programa'
                        string sCommand = cStrings.sysExtractString(sSQLExtra, 1, cStrings.sMSSSEP2);

                        // The command and its type are separated by cStrings.sMSSSEP2. Type 3 is
                        // an executable, 1 is an ERP query, and any other value is a query on the
                        // standard database. Type 2 is skipped when CFGToPCUseDBStandard is 0.
                        string sSQLExtraType = cStrings.sysExtractString(sSQLExtra, 2, cStrings.sMSSSEP2);
                        if (sSQLExtraType != "3")
                        {
                            if (sSQLExtraType == "2" && cDatabase.pGetParValue("CFGToPCUseDBStandard") == "0")
                            {
                                // The counter is advanced here because continue bypasses the
                                // increment at the end of the loop body.
                                iCounterSQLManager++;
                                continue;
                            }

                            //Identificar se é ERP ou STD para trocar as keywords     
                            sCommand = cDriver.pCheckKeywords(cDatabase.drCurrentSalesman, sCommand, "", 0, 0 ,cDatabase.iSyncTerminal, false, false);

                            if (sSQLExtraType == "1") //ERP
                            {
                                // An ERP connection is opened only when none is open. A failed
                                // connect is logged, sets iErrorCode 3 only when CFGStopOnError is
                                // 1, and calls pEndProcess in either case.
                                if (!cDatabase.ERP_Connected)
                                    if (!cDatabase.ERP_Connect(ref sRetVal))
                                    {
                                        if (!bIsRetryingToPC)
                                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_ConnectERPDB"),
                                                sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                        else
                                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC", sRetVal,
                                                "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                        if (sRetVal != "")
                                        {
                                            cDatabase.pSetParValue("CFGStopOnError", "1");
                                            cDatabase.pWriteException(sRetVal);
                                        }
                                        if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                            cDatabase.iErrorCode = 3;
                                        pEndProcess(iRetVal);
                                    }

                                // A failing ERP command is logged with the command text and the
                                // error. As with a failed connect, iErrorCode 3 depends on
                                // CFGStopOnError, while pEndProcess is called either way.
                                if (!cDatabase.ERP_RunQryNoResult(sCommand, ref sRetVal))
                                {
                                    if (!bIsRetryingToPC)
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, string.Format(GetResourceString("ErrMsg_ExecSQLToPCExtra"), iCounterSQLManager.ToString()),
                                            sCommand + "\r\n" + sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                    else
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC",
                                            sCommand + "\r\n" + sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);

                                    if (sRetVal != "")
                                    {
                                        cDatabase.pSetParValue("CFGStopOnError", "1");
                                        cDatabase.pWriteException(sRetVal);
                                    }
                                    if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                        cDatabase.iErrorCode = 3;
                                    pEndProcess(iRetVal);
                                }

                                // The ERP connection is closed after each command, so the next
                                // type 1 entry connects again.
                                cDatabase.ERP_Disconnect(ref sRetVal);
                            }
                            else //STD
                            {
                                //Connect to database
                                if (!cDatabase.STD_Connect(ref sRetVal))
                                {
                                    if (!bIsRetryingToPC)
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, GetResourceString("ErrMsg_ConnectSTDDB"),
                                            sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                    else
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC",
                                            sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                    if (sRetVal != "")
                                    {
                                        cDatabase.pSetParValue("CFGStopOnError", "1");
                                        cDatabase.pWriteException(sRetVal);
                                    }
                                    if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                        cDatabase.iErrorCode = 3;
                                    pEndProcess(iRetVal);
                                }

                                // Standard-database commands connect, run and disconnect for every
                                // entry, with the same failure handling as the ERP branch.
                                if (!cDatabase.STD_RunQryNoResult(sCommand, ref sRetVal))
                                {
                                    if (!bIsRetryingToPC)
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, string.Format(GetResourceString("ErrMsg_ExecSQLToPCExtra"), iCounterSQLManager.ToString()),
                                            sCommand + "\r\n" + sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                    else
                                        cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC",
                                            sCommand + "\r\n" + sRetVal, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                    if (sRetVal != "")
                                    {
                                        cDatabase.pSetParValue("CFGStopOnError", "1");
                                        cDatabase.pWriteException(sRetVal);
                                    }
                                    if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                        cDatabase.iErrorCode = 3;
                                    pEndProcess(iRetVal);
                                }

                                cDatabase.STD_Disconnect(ref sRetVal);
                            }
                        }
                        else //EXE
                        {
                            try
                            {
                                sCommand = cDriver.pCheckKeywords(cDatabase.drCurrentSalesman, sCommand, "", 0, 0, cDatabase.iSyncTerminal, false, false);
                                string sFilePath;
                                string sArguments;
                                // pGetFile_ArgsFromCommand splits the expanded command into the
                                // program path and the argument string.
                                pGetFile_ArgsFromCommand(sCommand, out sFilePath, out sArguments);

                                Process procInternal = new Process();
                                // UseShellExecute must be false for standard output and standard
                                // error to be redirected.
                                procInternal.StartInfo.UseShellExecute = false;
                                procInternal.StartInfo.RedirectStandardError = true;
                                procInternal.StartInfo.RedirectStandardOutput = true;

                                procInternal.StartInfo.FileName = sFilePath;
                                procInternal.StartInfo.Arguments = sArguments;

                                procInternal.Start();
                                // Standard output is read asynchronously while standard error is
                                // read to the end. This way a child that fills one pipe while the
                                // other is being read cannot leave both processes waiting.
                                var tskOutput = procInternal.StandardOutput.ReadToEndAsync();
                                sStdError = procInternal.StandardError.ReadToEnd();
                                sStdOutput = tskOutput.Result;

                                procInternal.WaitForExit();

                                int iExitCode = procInternal.ExitCode; //Confirmar error code no ficheiro
                                // A non-zero exit code becomes an exception that carries the code
                                // and standard error, so it takes the same error path as a failed
                                // start.
                                if (iExitCode != 0)
                                    throw new Exception(iExitCode.ToString() + " - " + sStdError);
                            }
                            catch (Exception e)
                            {
                                // Outside retry runs, the captured output and error text go into
                                // the third text field of the log. Retry runs log only the
                                // exception message.
                                if (!bIsRetryingToPC)
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, string.Format(GetResourceString("ErrMsg_ExecSQLToPCExtra"), iCounterSQLManager.ToString()),
                                        e.Message, sStdOutput + sStdError, cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                else
                                    cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, "RETRY_TOPC",
                                        e.Message, "", cDatabase.LogStatus.eError, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0);
                                if (sRetVal != "")
                                {
                                    cDatabase.pSetParValue("CFGStopOnError", "1");
                                    cDatabase.pWriteException(sRetVal);
                                }
                                //Afetar os erro globais se necessário
                                if (cDatabase.pGetParValue("CFGStopOnError") == "1")
                                    cDatabase.iErrorCode = 3;
                                pEndProcess(iRetVal);

                            }
                        }

                        // The end-of-entry log carries the program output for executables and
                        // empty text for queries.
                        if (!bIsRetryingToPC)
                        {
                            cDriver.pAddLog(cDatabase.iSyncTerminal, sLogStamp, string.Format(GetResourceString("InfMsg_SQLExtraToPCEnd"), iCounterSQLManager.ToString()),
                                "", sStdOutput + sStdError, cDatabase.LogStatus.eInfo, 0, cDatabase.iLogType, ref sRetVal, "", "", "", 0, 0); //Log tudo ok
                            if (sRetVal != "")
                            {
                                cDatabase.pSetParValue("CFGStopOnError", "1");
                                cDatabase.pWriteException(sRetVal);
                            }
                        }

                        iCounterSQLManager++;
                    }

                }

                //Preparar para ir buscar o próximo
                iFile++;
            }

            // This is reached after the last file, or at once when no file was pending.
            pEndProcess(iRetVal);
        }
    }
}
