using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace MSSDUtils
{
    /// <summary>
    /// Leitura do TRF em texto, ficheiros, e-mail e notificações push.
    /// </summary>
    public static class cUtils
    {
        // Devolve a próxima linha do TRF (de STX até ETX; "" no fim). filePos fica com a posição do primeiro
        // carácter da linha e lastPos com a posição onde continua a leitura. As linhas já integradas (SOH)
        // são saltadas, salvo depois do ERP, em que todas as linhas começam por SOH.
        public static string fGetLine(string sFileString, ref int filePos, ref int lastPos, bool bLoadAfterERP)
        {
            char cLineStart = bLoadAfterERP ? cStrings.sMSSSOH : cStrings.sMSSSTX;
            if (sFileString == null || lastPos >= sFileString.Length)
                return "";
            int iStart = sFileString.IndexOf(cLineStart, lastPos);
            if (iStart < 0)
                return "";
            int iEnd = sFileString.IndexOf(cStrings.sMSSETX, iStart);
            if (iEnd < 0)
                iEnd = sFileString.Length - 1;
            filePos = iStart;
            lastPos = iEnd + 1;
            return sFileString.Substring(iStart, iEnd - iStart + 1);
        }

        public static void sysRenameFile(string sFrom, string sTo)
        {
            if (File.Exists(sTo))
                File.Delete(sTo);
            File.Move(sFrom, sTo);
        }

        // "" quando o e-mail foi enviado, senão o texto do erro. iSSL 1 usa SSL/TLS; o corpo é HTML salvo com bPlainText.
        public static string sysSendEmailSMTP(string sUser, string sPassword, string sSMTP, string sFrom, string[] aTo, string sSubject, string sBody, string[] aAttachments, int iPort, int iSSL, bool bPlainText)
        {
            try
            {
                using (MailMessage mMessage = new MailMessage())
                using (SmtpClient smtpClient = new SmtpClient(sSMTP, iPort > 0 ? iPort : 25))
                {
                    mMessage.From = new MailAddress(sFrom);
                    foreach (string sTo in aTo)
                        if (!string.IsNullOrWhiteSpace(sTo))
                            mMessage.To.Add(sTo.Trim());
                    mMessage.Subject = sSubject;
                    mMessage.Body = sBody;
                    mMessage.IsBodyHtml = !bPlainText;
                    if (aAttachments != null)
                        foreach (string sAttach in aAttachments)
                            mMessage.Attachments.Add(new Attachment(sAttach));
                    smtpClient.EnableSsl = iSSL == 1;
                    smtpClient.Timeout = 30000;
                    if (sUser != "")
                        smtpClient.Credentials = new NetworkCredential(sUser, sPassword);
                    smtpClient.Send(mMessage);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
            }
        }

        // Envia pelo Outlook instalado (automação COM); "" quando enviado, senão o texto do erro.
        public static string sysSendEmailOutlook(string[] aTo, string sSubject, string sBody, string[] aAttachments)
        {
            try
            {
                Type tOutlook = Type.GetTypeFromProgID("Outlook.Application");
                if (tOutlook == null)
                    return "O Outlook não está instalado";
                object oOutlook = Activator.CreateInstance(tOutlook);
                object oMail = pInvoke(oOutlook, "CreateItem", BindingFlags.InvokeMethod, 0);
                pInvoke(oMail, "To", BindingFlags.SetProperty, string.Join(";", Array.FindAll(aTo, s => !string.IsNullOrWhiteSpace(s))));
                pInvoke(oMail, "Subject", BindingFlags.SetProperty, sSubject);
                pInvoke(oMail, "HTMLBody", BindingFlags.SetProperty, sBody);
                if (aAttachments != null)
                {
                    object oAttachments = pInvoke(oMail, "Attachments", BindingFlags.GetProperty);
                    foreach (string sAttach in aAttachments)
                        pInvoke(oAttachments, "Add", BindingFlags.InvokeMethod, sAttach);
                }
                pInvoke(oMail, "Send", BindingFlags.InvokeMethod);
                return "";
            }
            catch (Exception ex)
            {
                return ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
        }

        private static object pInvoke(object oTarget, string sMember, BindingFlags bfFlags, params object[] aArgs)
        {
            return oTarget.GetType().InvokeMember(sMember, bfFlags, null, oTarget, aArgs);
        }

        // POST da notificação para o serviço de push. O endereço e a chave estão em MSS_DriverCfg.ini, ao lado
        // do programa: [FIREBASE] URL e KEY. sData é a lista de campos JSON da mensagem (sem chavetas).
        public static string sysSendPushNotificationFirebase(string sTitle, string sBody, string sDeviceID, string sData)
        {
            try
            {
                string sIniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MSS_DriverCfg.ini");
                string sUrl = cIniFile.sysIniReadValue(sIniFile, "FIREBASE", "URL");
                if (sUrl == "")
                    return "Endereço das notificações push não configurado";
                string sJson = "{\"to\": " + pJsonString(sDeviceID) + ", \"notification\": {\"title\": " + pJsonString(sTitle) + ", \"body\": " + pJsonString(sBody) + "}"
                    + (sData != "" ? ", \"data\": {" + sData + "}" : "") + "}";
                using (HttpClient hcClient = new HttpClient())
                using (HttpRequestMessage hrRequest = new HttpRequestMessage(HttpMethod.Post, sUrl))
                {
                    hrRequest.Headers.TryAddWithoutValidation("Authorization", "key=" + cIniFile.sysIniReadValue(sIniFile, "FIREBASE", "KEY"));
                    hrRequest.Content = new StringContent(sJson, Encoding.UTF8, "application/json");
                    HttpResponseMessage hrResponse = hcClient.SendAsync(hrRequest).Result;
                    return hrResponse.IsSuccessStatusCode ? "" : ((int)hrResponse.StatusCode).ToString() + " " + hrResponse.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                return ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
        }

        private static string pJsonString(string sValue)
        {
            StringBuilder sbJson = new StringBuilder("\"");
            foreach (char c in sValue ?? "")
            {
                if (c == '"' || c == '\\')
                    sbJson.Append('\\').Append(c);
                else if (c < ' ')
                    sbJson.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sbJson.Append(c);
            }
            return sbJson.Append('"').ToString();
        }
    }
}
