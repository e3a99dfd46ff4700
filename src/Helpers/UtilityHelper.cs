/*
 * Small static helpers: random lowercase alphanumeric strings, a GUID format test, readable byte
 * sizes with binary units, and a JSON check that requires matching outer brackets before parsing.
 */
using System;
using System.Linq;

using System.Json;
using System.Windows;

namespace NorvaLix.Helpers
{
    class UtilityHelper
    {
        /// <summary>
        /// One shared Random, so calls in quick succession draw from one sequence instead of from
        /// new instances built close together.
        /// </summary>
        private static Random random = new Random();
        public static string RandomString(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            // Each of the length characters is picked independently from the 36 in chars; length 0
            // gives an empty string.
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public static bool IsGuid(string value)
        {
            Guid x;
            return Guid.TryParse(value, out x);
        }


        //Function to get a string for the file size

        public static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            // Divides by 1024 until the value is below 1024 or the unit reaches TB, keeping the
            // fraction of the last step only. Example: 1536 gives 1.5 KB, and 1023 stays 1023 B.
            for (i = 0; i < Suffix.Length - 1 && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }
        /// <summary>
        /// Determines whether the string is valid JSON drom its surface appearance.
        /// </summary>
        public static bool isValidJson(string strInput)
        {
            strInput = strInput.Trim();
#pragma warning disable IDE0045 // Convert to conditional expression
            // Only text wrapped in braces or brackets is parsed, and a parse failure of any kind
            // returns false.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    JsonValue obj = JsonValue.Parse(strInput);
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException jex)
                {
                    //Exception in parsing json
                    Console.WriteLine(jex.Message);
                    return false;
                }
                catch (Exception ex) //some other exception
                {
                    Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
#pragma warning restore IDE0045 // Convert to conditional expression
        }
    }
}
