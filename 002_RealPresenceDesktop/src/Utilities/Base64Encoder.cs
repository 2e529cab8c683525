/*
 * Converts strings to and from Base64 over their UTF-8 bytes. Any failure, including null or
 * malformed input, is rethrown as a plain Exception whose message is a prefix joined directly to
 * the inner message, without the inner exception attached.
 */
using System;
using System.Text;

namespace RealPresenceDesktop.Utilities
{
    class Base64Encoder
    {
        /// <summary>
        /// Encodes to Base64 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Encode(string data)
        {
            try
            {
                byte[] encData_byte = new byte[data.Length];
                encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                // For example, "hi" has the UTF-8 bytes 0x68 0x69 and encodes to "aGk=".
                string encodedData = Convert.ToBase64String(encData_byte);
                return encodedData;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Encode" + ex.Message);
            }
        }

        /// <summary>
        /// Decodes to Base64
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Decode(string data)
        {
            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();
                // Input that is not valid Base64 throws FormatException here, which the catch
                // below rewraps.
                byte[] todecode_byte = Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);                               
                char[] decoded_char = new char[charCount];

                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);

                // Every NUL character is removed from the decoded text, wherever it occurs.
                string result = new String(decoded_char).Replace("\0", String.Empty);

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Decode" + ex.Message);
            }
        }
    }
}
