/*
 * Reads and updates single KEY=VALUE entries by scanning lines and tracking the current section
 * header. Reading returns the first matching key in the matching section. Writing loads all lines,
 * edits or inserts one line and rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MSSDUtils
{
    /// <summary>
    /// Leitura e escrita de ficheiros INI ([SECÇÃO] e CHAVE=VALOR; secções e chaves sem distinção de maiúsculas),
    /// na página de código ANSI do Windows (Encoding.Default no .NET Framework).
    /// </summary>
    public static class cIniFile
    {
        // "" quando o ficheiro, a secção ou a chave não existem.
        public static string sysIniReadValue(string sFile, string sSection, string sKey)
        {
            if (!File.Exists(sFile))
                return "";
            string sCurrent = "";
            // Lines before any header belong to section "", so they match only when sSection is
            // empty.
            foreach (string sLine in File.ReadAllLines(sFile, Encoding.Default))
            {
                string sText = sLine.Trim();
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                    sCurrent = sText.Substring(1, sText.Length - 2).Trim();
                else if (string.Equals(sCurrent, sSection, StringComparison.OrdinalIgnoreCase) && sText.IndexOf('=') > 0
                    && string.Equals(sText.Substring(0, sText.IndexOf('=')).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    return sText.Substring(sText.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        // Cria o ficheiro ou a secção quando faltam; substitui o valor de uma chave que já exista.
        public static void sysIniWriteValue(string sFile, string sSection, string sKey, string sValue)
        {
            List<string> aLines = File.Exists(sFile) ? new List<string>(File.ReadAllLines(sFile, Encoding.Default)) : new List<string>();
            string sCurrent = "";
            int iSectionEnd = -1;
            for (int i = 0; i < aLines.Count; i++)
            {
                string sText = aLines[i].Trim();
                if (sText.StartsWith("[") && sText.EndsWith("]"))
                {
                    sCurrent = sText.Substring(1, sText.Length - 2).Trim();
                    continue;
                }
                if (!string.Equals(sCurrent, sSection, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Only the first matching key in the section is replaced. The line is rewritten as
                // sKey=sValue, which drops the old key spelling and spacing.
                if (sText.IndexOf('=') > 0 && string.Equals(sText.Substring(0, sText.IndexOf('=')).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                {
                    aLines[i] = sKey + "=" + sValue;
                    File.WriteAllLines(sFile, aLines, Encoding.Default);
                    return;
                }
                // iSectionEnd ends as the last non-blank line of the section, so a new key goes
                // before trailing blank lines. For example, with [A], X=1, blank, [B], writing Y
                // to A inserts it at index 2.
                if (sText != "")
                    iSectionEnd = i;
            }
            if (iSectionEnd < 0)
            {
                // This is reached when the section has no non-blank lines or is absent. The key
                // then goes straight after the header, and a missing header is appended at the end
                // of the file.
                int iHeader = aLines.FindIndex(s => string.Equals(s.Trim(), "[" + sSection + "]", StringComparison.OrdinalIgnoreCase));
                if (iHeader < 0)
                {
                    aLines.Add("[" + sSection + "]");
                    iHeader = aLines.Count - 1;
                }
                iSectionEnd = iHeader;
            }
            aLines.Insert(iSectionEnd + 1, sKey + "=" + sValue);
            File.WriteAllLines(sFile, aLines, Encoding.Default);
        }
    }
}
