/*
 * String extensions that convert text to and from Base64, always using UTF-8 for the bytes, so a
 * round trip returns the original text.
 */
using System;
using System.Linq;
using System.Text;

namespace TelvaRio.Adaptor.Extensions
{
    public static class Base64StringExtensions
    {
        public static string ToBase64String(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string FromBase64String(this string value)
        {
            // Invalid Base64 input makes Convert throw a FormatException.
            byte[] valueBytes = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(valueBytes, 0, valueBytes.Count());
        }
    }
}
