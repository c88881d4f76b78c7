using System;

namespace Assets.Scripts.Tools
{
    public static class TextConverter
    {
        private static string zero = "0.00";

        public static string ShortenDigits(this double number)
        {
            if (number <= 0d)
                return zero;

            //Shorten to numbers: K, M, B etc.
            var digit = (int)(Math.Log10(number)) / 3;
            var shownDigit = new string[]
                { string.Empty, "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc",
                        "No", "Dc", "UnD", "DoD", "TrD", "QaD", "QiD" };
            // Under a thousandth no suffix is shown, and past the last one it is kept.
            digit = Math.Clamp(digit, 0, shownDigit.Length - 1);

            number /= Math.Pow(1000, digit);

            return (Math.Truncate(number * 100) / 100).ToString("0.00") + shownDigit[digit];
        }

    }
}
