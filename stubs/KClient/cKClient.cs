// Stand-in for the print engine KClient.exe, a renderer that can't be had here. Started by ToPC as
// "PrintEngine\KClient.exe PrintEngine": it reads <its folder>\PrintEngine\PrintEngine.ini [PRINT] (LAYOUT, PAR_0..PAR_3
// = the document's EXR, TPD, SER, NDC, PDFNAME), reads that document from <its folder>\PrintEngine\MSS_DataBase.sdf and
// writes a one-page PDF of its header and lines to PDFNAME. [PRINT] RESULT is "" on success, else the error.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using MSSDUtils;
using SQLiteUtils;

namespace KClient
{
    public static class cKClient
    {
        public static int Main(string[] aArgs)
        {
            string sFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, aArgs.Length > 0 ? aArgs[0] : "PrintEngine");
            string sIniFile = Path.Combine(sFolder, "PrintEngine.ini");
            try
            {
                Func<string, string> fPar = sKey => cIniFile.sysIniReadValue(sIniFile, "PRINT", sKey).Replace("'", "''");
                cSQLiteDatabase dbPrint = new cSQLiteDatabase();
                if (!dbPrint.OpenDatabase(Path.Combine(sFolder, "MSS_DataBase.sdf"), cSQLiteDatabase.eOpenMode.OpenReadWrite))
                    throw new Exception(dbPrint.GetErrorMsg());
                string sWhere = "EXR = '" + fPar("PAR_0") + "' AND {0}TPD = '" + fPar("PAR_1") + "' AND {0}SER = '" + fPar("PAR_2") + "' AND {0}NDC = " + cConversions.sysStringToInt(fPar("PAR_3"));
                DataTable dtDoc = null, dtLines = null;
                bool bOK = dbPrint.ExecuteQuery("SELECT DCCEXR, DCCTPD, DCCSER, DCCNDC, DCCDTA, DCCCLI, CLINOM, DCCTOT FROM MSDCC LEFT JOIN MSCLI ON CLICOD = DCCCLI WHERE DCC" + string.Format(sWhere, "DCC"), ref dtDoc)
                    && dbPrint.ExecuteQuery("SELECT DCLART, DCLDSC, DCLQTD, DCLPRC, DCLTOT FROM MSDCL WHERE DCL" + string.Format(sWhere, "DCL") + " ORDER BY DCLLIN", ref dtLines);
                dbPrint.CloseDatabase();
                if (!bOK)
                    throw new Exception(dbPrint.GetErrorMsg());
                if (dtDoc.Rows.Count == 0)
                    throw new Exception("Documento não encontrado");

                DataRow drDoc = dtDoc.Rows[0];
                List<string> aText = new List<string>
                {
                    "Documento " + drDoc["DCCEXR"] + " " + drDoc["DCCTPD"] + " " + drDoc["DCCSER"] + "/" + drDoc["DCCNDC"] + "  Data " + cConversions.sysMSSDateTimeFormated(drDoc["DCCDTA"].ToString(), 1),
                    "Cliente " + drDoc["DCCCLI"] + " " + drDoc["CLINOM"],
                    "Modelo " + Path.GetFileName(cIniFile.sysIniReadValue(sIniFile, "PRINT", "LAYOUT")),
                    ""
                };
                foreach (DataRow dr in dtLines.Rows)
                    aText.Add(dr["DCLART"] + "  " + dr["DCLDSC"] + "  " + dr["DCLQTD"] + " x " + dr["DCLPRC"] + " = " + dr["DCLTOT"]);
                aText.Add("");
                aText.Add("Total " + drDoc["DCCTOT"]);
                File.WriteAllBytes(cIniFile.sysIniReadValue(sIniFile, "PRINT", "PDFNAME"), pPdf(aText));
                cIniFile.sysIniWriteValue(sIniFile, "PRINT", "RESULT", "");
                return 0;
            }
            catch (Exception ex)
            {
                cIniFile.sysIniWriteValue(sIniFile, "PRINT", "RESULT", ex.Message.Replace("\r", "").Replace("\n", "<13><10>"));
                return 1;
            }
        }

        // PDF de uma página A4 com as linhas de texto em Helvetica.
        private static byte[] pPdf(List<string> aText)
        {
            StringBuilder sbContent = new StringBuilder("BT /F1 10 Tf 50 800 Td 14 TL\n");
            foreach (string sLine in aText)
                sbContent.Append("(" + sLine.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            sbContent.Append("ET");
            string[] aObjects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.GetEncoding(1252).GetByteCount(sbContent.ToString()) + " >>\nstream\n" + sbContent + "\nendstream"
            };
            StringBuilder sbPdf = new StringBuilder("%PDF-1.4\n");
            List<int> aOffsets = new List<int>();
            for (int i = 0; i < aObjects.Length; i++)
            {
                aOffsets.Add(Encoding.GetEncoding(1252).GetByteCount(sbPdf.ToString()));
                sbPdf.Append((i + 1) + " 0 obj\n" + aObjects[i] + "\nendobj\n");
            }
            int iXref = Encoding.GetEncoding(1252).GetByteCount(sbPdf.ToString());
            sbPdf.Append("xref\n0 " + (aObjects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int iOffset in aOffsets)
                sbPdf.Append(iOffset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            sbPdf.Append("trailer\n<< /Size " + (aObjects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + iXref + "\n%%EOF\n");
            return Encoding.GetEncoding(1252).GetBytes(sbPdf.ToString());
        }
    }
}
