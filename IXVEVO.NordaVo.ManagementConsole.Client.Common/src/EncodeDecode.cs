/*
 * Converts strings to and from Base64, with UTF-8 as the byte encoding both ways, so DecodeFrom64
 * gives back the exact text that EncodeTo64 took in.
 */
using System;
using System.Text;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    public class EncodeDecode
    {
        //Encodes the string to Base64  format.
        public string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes
                  = System.Text.Encoding.UTF8.GetBytes(toEncode);
            string returnValue
                  = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public string DecodeFrom64(string encodedData)
        {
            // FromBase64String throws FormatException on input that is not valid Base64. The bytes
            // are then read as UTF-8 to match how EncodeTo64 produced them.
            byte[] encodedDataAsBytes
                = System.Convert.FromBase64String(encodedData);
            string returnValue =
               System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
            return returnValue;
        }
    }
}
