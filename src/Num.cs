/*
 * Formats a value for display by scaling it by 100, rounding, and adding thousands separators.
 */
using UnityEngine;

namespace Realm
{
    /// <summary>Display formatting for scaled numbers.</summary>
    public static class Num
    {
        public const float Show = 100f;

        public static string F(float v)
        {
            return Mathf.Round(v * Show).ToString("N0");
        }
    }
}
