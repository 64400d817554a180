/*
 * Authors' library: an inclusive range of whole numbers set in the inspector, e.g. the allowed
 * terms and results of SimpleCalcGenerator.
 */
using System;

namespace MathUtil
{
    [Serializable]
    public class NumberRange
    {
        public enum ComparisonMethod
        {
            /// <summary>The value lies in min..max, both ends included.</summary>
            EQ
        }

        public int min;
        public int max;

        public bool verify(int value, ComparisonMethod method)
        {
            switch (method)
            {
                case ComparisonMethod.EQ:
                    return value >= min && value <= max;
                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }
    }
}
