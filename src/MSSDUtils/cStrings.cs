using System;

namespace MSSDUtils
{
    /// <summary>
    /// Separadores dos ficheiros de transferência e funções de texto.
    /// </summary>
    public static class cStrings
    {
        public const char sMSSSOH = '\u0001';       // Linha já integrada
        public const char sMSSSTX = '\u0002';       // Início de linha
        public const char sMSSETX = '\u0003';       // Fim de linha
        public const char sMSSSEP = '\u00A6';       // Separador de campos
        public const char sMSSSEPACL = '|';         // Separador dos campos ACL
        public const char sMSSSEP2 = '#';           // Separador dos parâmetros CFGSQLToPCnn

        public static string sysQuotedStr(string sValue)
        {
            return "'" + sValue + "'";
        }

        public static string sysLeft(string sValue, int iLength)
        {
            if (sValue == null || iLength <= 0)
                return "";
            return iLength >= sValue.Length ? sValue : sValue.Substring(0, iLength);
        }

        public static string sysRight(string sValue, int iLength)
        {
            if (sValue == null || iLength <= 0)
                return "";
            return iLength >= sValue.Length ? sValue : sValue.Substring(sValue.Length - iLength);
        }

        // iStart conta a partir de 0, como Substring; o resultado é cortado ao tamanho do texto.
        public static string sysMiddle(string sValue, int iStart, int iLength = int.MaxValue)
        {
            if (sValue == null || iStart < 0 || iStart >= sValue.Length || iLength <= 0)
                return "";
            return sValue.Substring(iStart, Math.Min(iLength, sValue.Length - iStart));
        }

        // Campo iField (a contar de 1) de um texto separado por sSep; "" se não existir.
        public static string sysExtractString(string sValue, int iField, string sSep)
        {
            if (string.IsNullOrEmpty(sValue) || iField < 1)
                return "";
            string[] aFields = sValue.Split(new string[] { sSep }, StringSplitOptions.None);
            return iField <= aFields.Length ? aFields[iField - 1] : "";
        }

        public static string sysExtractString(string sValue, int iField, char cSep)
        {
            return sysExtractString(sValue, iField, cSep.ToString());
        }

        // Escreve o campo iField (a contar de 1), acrescentando os separadores que faltem.
        public static string sysSetString(string sValue, int iField, string sSep, string sFieldValue)
        {
            string[] aFields = (sValue ?? "").Split(new string[] { sSep }, StringSplitOptions.None);
            if (aFields.Length < iField)
                Array.Resize(ref aFields, iField);
            aFields[iField - 1] = sFieldValue;
            return string.Join(sSep, aFields);
        }

        public static int sysStringCount(string sValue, string sSearch)
        {
            int iCount = 0;
            if (string.IsNullOrEmpty(sValue) || string.IsNullOrEmpty(sSearch))
                return 0;
            for (int i = sValue.IndexOf(sSearch, StringComparison.Ordinal); i >= 0; i = sValue.IndexOf(sSearch, i + sSearch.Length, StringComparison.Ordinal))
                iCount++;
            return iCount;
        }
    }
}
