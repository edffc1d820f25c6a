/*
 * Formats a byte count as a short string with a binary unit suffix; for example, 1536 gives 1.5
 * KB.
 */
using System;

namespace Google.Draroro.Utils
{
    public static class ByteSizeFormatter
    {
        private static readonly string[] _sizeSuffixes = { "b", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public static string SizeSuffix(long value, int decimalPlaces = 1)
        {
            // A negative value is formatted by its magnitude with a leading minus sign.
            return value < 0L
                ? "-" + SizeSuffixUnsigned((ulong)(-value), decimalPlaces)
                : SizeSuffixUnsigned((ulong)value, decimalPlaces);
        }

        public static string SizeSuffixUnsigned(ulong value, int decimalPlaces = 1)
        {
            if (decimalPlaces < 0)
            {
                throw new ArgumentOutOfRangeException("decimalPlaces");
            }
            if (value == 0ul)
            {
                return string.Format("{0:n" + decimalPlaces + "} bytes", 0);
            }

            // The integer part of the base-1024 logarithm picks the suffix index, and the shift
            // divides by 1024 to that power.
            int orderOfMagnitude = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (orderOfMagnitude * 10));
            // A value that would round to 1000 or more moves up one unit, so 1,024,000 bytes shows
            // as 1.0 MB rather than 1,000.0 KB.
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                orderOfMagnitude += 1;
                adjustedSize /= 1024;
            }

            return string.Format("{0:n" + decimalPlaces + "} {1}", adjustedSize, _sizeSuffixes[orderOfMagnitude]);
        }
    }
}
