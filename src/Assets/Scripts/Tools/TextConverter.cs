using System;

namespace Assets.Scripts.Tools
{
    public static class TextConverter
    {
        private static string zero = "0.00";

        /// <summary>
        /// 1234567 has log10 6.09, giving index 2 and "1.23M". Digits are truncated, not rounded,
        /// so 1999 shows as "1.99K".
        /// </summary>
        public static string ShortenDigits(this double number)
        {
            // Zero and negative numbers show as "0.00".
            if (number <= 0d)
                return zero;

            //Shorten to numbers: K, M, B etc.
            var suffixIndex = (int)(Math.Log10(number)) / 3;
            var suffixes = new string[]
                { string.Empty, "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc",
                        "No", "Dc", "UnD", "DoD", "TrD", "QaD", "QiD" };
            // Under a thousandth no suffix is shown, and past the last one it is kept.
            suffixIndex = Math.Clamp(suffixIndex, 0, suffixes.Length - 1);

            number /= Math.Pow(1000, suffixIndex);

            return (Math.Truncate(number * 100) / 100).ToString("0.00") + suffixes[suffixIndex];
        }

    }
}
