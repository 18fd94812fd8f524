/*
 * Static helpers that turn loosely typed values, such as database column objects where DBNull
 * stands for a missing value, into nullable ints, doubles and bools, and that format doubles and
 * pick culture providers. The double parser first rewrites mixed comma and point separators into
 * an invariant-culture number. The string trimmer round-trips through UTF-16 bytes to cut text at
 * its first NUL character.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public class Convertor
    {
        /// <summary>
        /// A null sequence gives an empty list; Cast&lt;int&gt; only unboxes boxed ints, so a null
        /// element or a boxed long throws InvalidCastException.
        /// </summary>
        public static List<int> CastObjectArrayToIntList(IEnumerable<object> objects)
        {
            var returnInts = new List<int>();
            if (objects != null)
            {
                returnInts.AddRange(objects.Cast<int>());
            }

            return returnInts;
        }

        public static int? GetNullableInteger(object param)
        {
            int? value = null;
            if (param != null && !(param is DBNull))
            {
                // This is an unboxing cast: the object must be a boxed int, and a boxed short or
                // long throws.
                value = (int)param;
            }
            return value;
        }

        public static double? GetNullableDouble(object param)
        {
            double? value = null;
            if (param != null && !(param is DBNull))
            {
                var stringValue = param.ToString();

                if (!IsNullOrWhiteSpace(stringValue))
                {
                    stringValue = stringValue.Replace(@" ", String.Empty);
                    // Counts are taken once, before any separator is stripped, and still steer the
                    // later branches. For example "1.234.567" loses its points to give "1234567",
                    // and "1 234,56" becomes "1234,56" and then "1234.56".
                    var numberOfCommas = stringValue.Count(c => c.Equals(','));
                    var numberOfPoints = stringValue.Count(c => c.Equals('.'));
                    if (numberOfPoints > 1)
                    {
                        stringValue = stringValue.Replace(@".", String.Empty);
                    }

                    if (numberOfCommas > 1)
                    {
                        stringValue = stringValue.Replace(@",", String.Empty);
                    }
                    else if (numberOfCommas == 1 && numberOfPoints == 1 && stringValue.IndexOf(',') < stringValue.IndexOf('.'))
                    {
                        stringValue = stringValue.Replace(@",", String.Empty); // "1,234.5": the comma groups thousands
                    }
                    else if (numberOfCommas == 1)
                    {
                        stringValue = stringValue.Replace(@".", String.Empty).Replace(',', '.'); // "1.234,5" or "2,5"
                    }

                    // Parses with the invariant culture, so '.' is the decimal point; text that is
                    // still not numeric throws FormatException.
                    value = Double.Parse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture);
                }
            }

            return value;
        }

        public static bool? GetNullableBool(object param)
        {
            bool? value = null;
            if (param != null && !(param is DBNull))
            {
                value = (bool)param;
            }
            return value;
        }

        public static string TrimPhpDotNetUtf8(string str)
        {
            // Null, empty or whitespace-only input is returned unchanged, without trimming.
            if (!IsNullOrWhiteSpace(str))
            {
                var utf16BytesArray = Encoding.Unicode.GetBytes(str);
                var bytesList = new List<byte>();
                var endIndex = utf16BytesArray.Length;
                for (var i = 0; i < endIndex; i++)
                {
                    var currentByte = utf16BytesArray[i];
                    if (currentByte == 0x00 && (i + 1 >= endIndex || utf16BytesArray[i + 1] == 0x00) && (i % 2 == 0))
                    {
                        break;
                    }
                    bytesList.Add(currentByte);
                    // After adding a byte, the loop also ends when that byte was the last one.
                    if (((i + 1) >= endIndex) || ((currentByte == 0x00) && (utf16BytesArray[i + 1] == 0x00) && (i % 2 == 0)))
                    {
                        break;
                    }
                }
                utf16BytesArray = bytesList.ToArray();
                str = Encoding.Unicode.GetString(utf16BytesArray);
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                }
            }

            return str;
        }

        public static string ToFloatingPointString(double? nullableValue)
        {
            return !nullableValue.HasValue ? String.Empty : ToFloatingPointString(nullableValue.Value);
        }

        private static string ToFloatingPointString(double value)
        {
            var result = value.ToString(CultureInfo.InvariantCulture).ToUpper();
            // Default formatting may use exponent notation, such as 1E-07; the custom "0.###…"
            // format rewrites it in fixed-point form, here "0.0000001".
            if (result.Contains("E"))
            {
                return value.ToString("0." + new string('#', 339), CultureInfo.InvariantCulture);
            }

            return result;
        }

        public static IFormatProvider GetCultureInfo(CultureInfoOptions cultureInfoOptions)
        {
            switch (cultureInfoOptions)
            {
                case CultureInfoOptions.CurrentCulture:
                    return CultureInfo.CurrentCulture;
                case CultureInfoOptions.CurrentUICulture:
                    return CultureInfo.CurrentUICulture;
                case CultureInfoOptions.InstalledUICulture:
                    return CultureInfo.InstalledUICulture;
                // Language-only options map to a fixed country culture, and any option not listed
                // falls back to the invariant culture.
                case CultureInfoOptions.en:
                case CultureInfoOptions.en_GB:
                    return CultureInfo.GetCultureInfo("en-GB");
                case CultureInfoOptions.en_US:
                    return CultureInfo.GetCultureInfo("en-US");
                case CultureInfoOptions.nl:
                case CultureInfoOptions.nl_NL:
                    return CultureInfo.GetCultureInfo("nl-NL");
                case CultureInfoOptions.nl_BE:
                    return CultureInfo.GetCultureInfo("nl-BE");
                default:
                    return CultureInfo.InvariantCulture;
            }
        }

        private static bool IsNullOrWhiteSpace(string value)
        {
            return String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim());
        }
    }
}
