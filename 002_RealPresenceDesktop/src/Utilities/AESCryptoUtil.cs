/*
 * Encrypts and decrypts strings with AES routines exported from the native CallControl.dll. Text
 * is passed as UTF-8 bytes and ciphertext travels as Base64. The public string methods wrap
 * private byte-array helpers. On any exception they log the error and return an empty string, so
 * callers cannot tell a failure from an empty result.
 */
using System.Text;
using System.Runtime.InteropServices;
using System;

namespace RealPresenceDesktop.Utilities
{
    public class AESCryptoUtil
    {
        [DllImport("CallControl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int AESSecEncryptData_Exported(
            byte[] pdata,
            int dataLen,
            byte[] pEncryptData,
            ref int encryptLen
        );

        [DllImport("CallControl.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int AESSecDecryptData_Exported(
            byte[] pdata,
            int dataLen,
            byte[] pDecryptData,
            ref int decryptLen
        );

        public static string Encrypt(string input)
        {
            string output = "";
            try
            {
                // Text is encoded as UTF-8, matching the encoding Decrypt reads the result back with.
                output = Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(input)));
            }
            catch (Exception e)
            {
                LogManager.Error("AESCryptoUtil.Encrypt failed!");
                LogManager.Exception(e);
            }
            return output;
        }

        /// <summary>
        /// The native routine writes into a fixed 256-byte buffer and reports through length how
        /// many bytes it produced; only that many bytes are copied out. If length stays 0 the
        /// result is an empty array.
        /// </summary>
        private static byte[] Encrypt(byte[] input)
        {
            byte[] buffer = new byte[256];
            int length = 0;

            AESSecEncryptData_Exported(input,input.Length,buffer,ref length);

            byte[] bufferEnd = new byte[length];
            Array.Copy(buffer, bufferEnd, length);
            return bufferEnd;
        }

        public static string Decrypt(string input)
        {
            string output = "";
            try
            {
                // TrimEnd removes any trailing NUL characters left in the decrypted bytes, so text
                // followed by zero bytes comes back without them.
                output = Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(input))).TrimEnd('\0');
            }
            catch (Exception e)
            {
                LogManager.Error("AESCryptoUtil.Decrypt failed!");
                LogManager.Exception(e);
            }

            return output;
        }

        /// <summary>
        /// Mirrors the encrypt helper: it uses the same fixed 256-byte output buffer and copies out
        /// as many bytes as the native call reports.
        /// </summary>
        private static byte[] Decrypt(byte[] input)
        {
            byte[] buffer = new byte[256];
            int length = 0;

            AESSecDecryptData_Exported(input, input.Length, buffer, ref length);

            byte[] bufferEnd = new byte[length];
            Array.Copy(buffer, bufferEnd, length);
            return bufferEnd;
        }
    }
}
