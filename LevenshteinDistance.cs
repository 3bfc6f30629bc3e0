using System;

//
// Implementation of Levenshtein distance (Edit distance) Algorithm
//    
//    Core functions
//        public static int Compute(string s, string t)
//        {...}
namespace BellaRia
{
    internal static class LevenshteinDistance
    {
        /// <summary>
        /// Compute the outlined distance. How many operations (insert / delete / replace) one has to perform to transform s into t.
        /// </summary>
        /// <param name="s">The starting string.</param>
        /// <param name="t">The final string.</param>
        /// <returns>The number of operations required to transform s into t.</returns>
        public static int Compute(string s, string t)
        {
            // Null and empty count alike: distance is the length of the other string, so both null
            // gives 0.
            if (string.IsNullOrEmpty(s))
            {
                if (string.IsNullOrEmpty(t))
                    return 0;
                return t.Length;
            }

            if (string.IsNullOrEmpty(t))
            {
                return s.Length;
            }
            int n = s.Length;
            int m = t.Length;
            // Row j, column i holds the distance between the first j chars of s and the first i
            // chars of t.
            int[,] d = new int[n + 1, m + 1];
            int i = 0;

            // First column: turning a prefix of s into nothing takes one delete per char.
            for (; i <= n; d[i, 0] = i++);
            i = 1;

            // First row, starting at 1 because d[0,0] is already set.
            for (; i <= m; d[0, i] = i++);
            for (int j = 1; j <= n; j++)
            {
                for (i = 1; i <= m; i++)
                {
                    int cost;
                    // Rows index s and columns index t, so t[i-1] pairs with s[j-1]. Example:
                    // "kitten" to "sitting" gives 3.
                    cost = (t[i - 1] == s[j - 1]) ? 0 : 1;
                    int left = d[j - 1, i] + 1;
                    int up = d[j, i - 1] + 1;
                    int upRight = d[j - 1, i - 1] + cost;
                    d[j, i] = Math.Min(Math.Min(left, up), upRight);
                }
            }

            return d[n, m];
        }
    }
}
