/*
 * Verifies and decrypts a base64 payload of salt, IV, AES ciphertext and trailing HMAC.
 * Decrypt_MSS derives both keys with one PBKDF2 call, checks the MAC before decrypting, and uses
 * pSlice to copy out the key halves and the IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MSSDUtils
{
    /// <summary>
    /// Desencriptação das palavras-passe guardadas como "ENCRYPTED:&lt;base64&gt;".
    /// Formato: base64(sal[16] + iv[16] + texto cifrado AES-256-CBC + HMAC-SHA256[32]); as chaves AES e HMAC
    /// (32 bytes cada) saem de PBKDF2-SHA1(palavra-passe, sal, 10000 iterações, 64 bytes).
    /// </summary>
    public static class cEncryption
    {
        // Usa sPassword, ou sDefaultPassword quando sPassword está vazia. sMsg fica vazia quando tudo correu bem.
        public static bool Decrypt_MSS(string sEncrypted, string sPassword, string sDefaultPassword, out string sDecrypted, out string sMsg)
        {
            sDecrypted = "";
            sMsg = "";
            try
            {
                byte[] aData = Convert.FromBase64String(sEncrypted);
                // 80 bytes is the smallest valid payload: 16 bytes of salt, 16 of IV, one 16-byte
                // AES block and 32 MAC bytes.
                if (aData.Length < 80)
                    throw new CryptographicException("Texto encriptado inválido");
                byte[] aSalt = new byte[16];
                Array.Copy(aData, 0, aSalt, 0, 16);
                byte[] aKeys;
                using (Rfc2898DeriveBytes pbKey = new Rfc2898DeriveBytes(string.IsNullOrEmpty(sPassword) ? sDefaultPassword : sPassword, aSalt, 10000))
                    aKeys = pbKey.GetBytes(64);
                using (HMACSHA256 hmac = new HMACSHA256(pSlice(aKeys, 32, 32)))
                {
                    // The MAC covers everything except its own last 32 bytes. A wrong password
                    // changes the HMAC key, so it fails here before AES runs.
                    byte[] aMac = hmac.ComputeHash(aData, 0, aData.Length - 32);
                    int iDiff = 0;
                    // All 32 bytes are compared without stopping early, and iDiff stays 0 only
                    // when every byte matches.
                    for (int i = 0; i < 32; i++)
                        iDiff |= aMac[i] ^ aData[aData.Length - 32 + i];
                    if (iDiff != 0)
                        throw new CryptographicException("Chave de desencriptação errada");
                }
                // The ciphertext starts at offset 32, after the salt and IV. Length - 64 drops
                // those and the MAC, so an 80-byte payload decrypts one 16-byte block.
                using (Aes aes = Aes.Create())
                using (ICryptoTransform ctDecryptor = aes.CreateDecryptor(pSlice(aKeys, 0, 32), pSlice(aData, 16, 16)))
                    sDecrypted = Encoding.UTF8.GetString(ctDecryptor.TransformFinalBlock(aData, 32, aData.Length - 64));
                return true;
            }
            catch (Exception ex)
            {
                // Bad base64, a short payload, a MAC mismatch and padding errors all end here,
                // with sDecrypted left empty.
                sMsg = ex.Message;
                return false;
            }
        }

        private static byte[] pSlice(byte[] aData, int iStart, int iLength)
        {
            byte[] aSlice = new byte[iLength];
            Array.Copy(aData, iStart, aSlice, 0, iLength);
            return aSlice;
        }
    }
}
