using System;

namespace PrineVia.Client
{
    /// <summary>
    /// Преобразования данных ответов сервиса.
    /// </summary>
    internal static class ConvertUtils
    {
        /// <summary>
        /// Hex text, two digits a byte, upper or lower case, no separators, to bytes.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new FormatException("Строка шестнадцатеричных цифр нечётной длины.");

            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < arr.Length; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + GetHexVal(hex[(i << 1) + 1]));
            }
            return arr;
        }

        private static int GetHexVal(char hex)
        {
            int val = (int)hex;
            // '0'-'9' are 48-57, 'A'-'F' 65-70, 'a'-'f' 97-102.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }
    }
}
