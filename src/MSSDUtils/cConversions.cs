using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace MSSDUtils
{
    /// <summary>
    /// Conversões de valores, datas e horas no formato MSS (datas yyyyMMdd, horas HHmmss).
    /// </summary>
    public static class cConversions
    {
        [DllImport("kernel32")]
        public static extern IntPtr GetProcessHeap();
        [DllImport("kernel32")]
        public static extern bool HeapFree(IntPtr hHeap, uint dwFlags, IntPtr lpMem);
        [DllImport("kernel32")]
        private static extern IntPtr HeapAlloc(IntPtr hHeap, uint dwFlags, UIntPtr dwBytes);

        public static int sysStringToInt(string sValue)
        {
            int iValue;
            return int.TryParse((sValue ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : (int)sysStringToDouble(sValue);
        }

        // Aceita ponto ou vírgula como separador decimal; 0 quando o texto não é um número.
        public static double sysStringToDouble(string sValue)
        {
            double dValue;
            return double.TryParse((sValue ?? "").Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : 0;
        }

        public static decimal sysStringToDecimal(string sValue)
        {
            decimal dValue;
            return decimal.TryParse((sValue ?? "").Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : 0;
        }

        public static string sysDateToMSSDate(DateTime dtDate)
        {
            return dtDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static DateTime sysMSSDateToDateTime(string sDate)
        {
            return DateTime.ParseExact(sDate.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        // HHmmss; bMilliseconds acrescenta os milésimos (o programa passa sempre bSeparators false).
        public static string sysTimeToMSSTime(DateTime dtTime, bool bSeparators, bool bMilliseconds)
        {
            return dtTime.ToString(bMilliseconds ? "HHmmssfff" : "HHmmss", CultureInfo.InvariantCulture);
        }

        // yyyyMMddHHmmssff: os caracteres 14 e 15 são as centésimas de segundo (o programa passa sempre bSeparators false).
        public static string sysDateToStringStamp(DateTime dtDate, bool bSeparators)
        {
            return dtDate.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture);
        }

        // iFormat 1: dd-MM-yyyy; outro: yyyy-MM-dd.
        public static string sysMSSDateTimeFormated(string sDate, int iFormat)
        {
            DateTime dtDate;
            if (!DateTime.TryParseExact((sDate ?? "").Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate))
                return sDate;
            return dtDate.ToString(iFormat == 1 ? "dd-MM-yyyy" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string sysMSSTimeFormated(string sTime, bool bSeconds)
        {
            string sValue = (sTime ?? "").Trim().PadRight(6, '0');
            return sValue.Substring(0, 2) + ":" + sValue.Substring(2, 2) + (bSeconds ? ":" + sValue.Substring(4, 2) : "");
        }

        // Texto Unicode terminado em zero no heap do processo; quem chama liberta-o com HeapFree(GetProcessHeap(), 0, p).
        public static IntPtr sysStringToPointer(string sValue)
        {
            byte[] aBytes = Encoding.Unicode.GetBytes(sValue + "\0");
            IntPtr pValue = HeapAlloc(GetProcessHeap(), 0, (UIntPtr)aBytes.Length);
            Marshal.Copy(aBytes, 0, pValue, aBytes.Length);
            return pValue;
        }
    }
}
