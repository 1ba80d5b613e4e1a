/*
 * Both names are trimmed and lowercased, and the method exits early when they are equal or either
 * is empty. Otherwise it pairs equal letters that lie within a window of each other, counts paired
 * letters that appear in a different order, and forms the Jaro score from these counts. It then
 * raises the score for up to four equal leading letters.
 */
using System;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// Jaro-Winkler similarity of two names, case ignored: 1 for equal names, 0 for names without
    /// common letters.
    /// </summary>
    internal static class FuzzyMatch
    {
        public static double Similarity(string a, string b)
        {
            a = (a ?? string.Empty).Trim().ToLowerInvariant();
            b = (b ?? string.Empty).Trim().ToLowerInvariant();

            if (a == b)
            {
                return 1.0;
            }

            if (a.Length == 0 || b.Length == 0)
            {
                return 0.0;
            }

            // The window is half the longer length minus one, and never below 0. For lengths 6 and
            // 4 it is 2, so a[i] may pair with b[i-2] to b[i+2].
            int range = Math.Max(0, Math.Max(a.Length, b.Length) / 2 - 1);
            bool[] a_matched = new bool[a.Length];
            bool[] b_matched = new bool[b.Length];
            int matches = 0;

            for (int i = 0; i < a.Length; i++)
            {
                int start = Math.Max(0, i - range);
                int end = Math.Min(b.Length - 1, i + range);
                for (int j = start; j <= end; j++)
                {
                    if (!b_matched[j] && a[i] == b[j])
                    {
                        a_matched[i] = true;
                        b_matched[j] = true;
                        matches++;
                        break;
                    }
                }
            }

            if (matches == 0)
            {
                return 0.0;
            }

            int transpositions = 0;
            for (int i = 0, j = 0; i < a.Length; i++)
            {
                if (!a_matched[i])
                {
                    continue;
                }
                // Both arrays hold the same number of paired letters, so j never runs past b.
                while (!b_matched[j])
                {
                    j++;
                }
                if (a[i] != b[j])
                {
                    transpositions++;
                }
                j++;
            }

            double m = matches;
            // For "martha" and "marhta" there are 6 pairs, and t/h are swapped, giving 2
            // mismatches, which count as 1 transposition. The score is (1 + 1 + 5/6) / 3 ≈ 0.944.
            double jaro = (m / a.Length + m / b.Length + (m - transpositions / 2.0) / m) / 3.0;

            int prefix = 0;
            while (prefix < Math.Min(4, Math.Min(a.Length, b.Length)) && a[prefix] == b[prefix])
            {
                prefix++;
            }

            // With the prefix "mar" (3 letters), the score becomes 0.944 + 0.3 × 0.056 ≈ 0.961.
            // The bonus fills at most 40% of the gap to 1, so the result stays ≤ 1.
            return jaro + prefix * 0.1 * (1.0 - jaro);
        }
    }
}
