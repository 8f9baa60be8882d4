/*
 * Converts strings to and from two-digit hex and checks whether a file starts with the PDF
 * signature.
 */
using System;
using System.IO;
using System.Text;

namespace SimPlatesUltra.Core.Utilities
{
    public class StringsHelper
    {
        /// <summary>
        /// Each char becomes its code in lowercase hex, padded to two digits, so "Hi" gives "4869";
        /// a char above 0xFF gives four digits, which ConvertHexToString then reads as two chars.
        /// </summary>
        public static string ConvertStringToHex(string asciiString)
        {
            string hex = "";
            for (int i = 0; i < asciiString.Length; i++)
            {
                int value = asciiString[i];
                hex += String.Format("{0:x2}", value);
            }
            return hex;
        }
        //and then to convert the HEX back into ASCII: 

        public static string ConvertHexToString(string HexValue)
        {
            string StrValue = "";
            // Consumes two digits per char; an odd-length input throws on the last single digit.
            while (HexValue.Length > 0)
            {

                StrValue += Convert.ToChar(Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();
                HexValue = HexValue.Substring(2, HexValue.Length - 2);
            }
            return StrValue;
        }

        /// <summary>
        /// Compares the first four bytes with "%PDF"; a file shorter than four bytes returns fewer
        /// bytes and gives false.
        /// </summary>
        public static bool IsPDF(string filePath)
        {
            using (BinaryReader reader = new BinaryReader((new StreamReader(filePath)).BaseStream))
            {
                byte[] chunk = reader.ReadBytes(4);
                reader.Close();
                return ASCIIEncoding.ASCII.GetString(chunk) == "%PDF";
            }
        }

    }
}
