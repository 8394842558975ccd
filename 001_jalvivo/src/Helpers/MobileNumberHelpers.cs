/*
 * Normalizes a pasted phone number to a leading-zero national form. It strips spaces, "+44" and
 * "(0)", cuts off any extension, and keeps the last ten characters. It then prefixes "7" to a
 * nine-character remainder and always prefixes "0".
 */
using System;

namespace jalvivo.Helpers
{
    public static class MobileNumberHelpers
    {
        public static string ConvertPastedNumberToNormal(string number)
        {
            var formatted = number;
            formatted = formatted.Replace(" ", "");
            formatted = formatted.Replace("+44", "");
            formatted = formatted.Replace("(0)", "");
            if (formatted.ToLower().Contains("ext"))
            {
                // Example: "+44 7700 900123 ext 12" becomes "7700900123ext12" and splits on "ext"
                // to "7700900123". That is ten characters, so the result is "07700900123".
                var split = formatted.ToLower().Split(new string[] { "ext" }, StringSplitOptions.RemoveEmptyEntries);
                if (split[0] != null)
                    formatted = split[0].Trim();
            }
            // Longer input keeps its last ten characters, so "07700900123" becomes "7700900123"
            // and then "07700900123" again.
            if (formatted.Length > 10)
                formatted = formatted.Substring(formatted.Length - 10, 10);
            if (formatted.Length == 9)
                formatted = "7" + formatted;
            formatted = "0" + formatted;

            return formatted;
        }
    }
}
