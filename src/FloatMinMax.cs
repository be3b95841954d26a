using System;

namespace SOLRETOR
{
    /// <summary>
    /// A range of possible values, such as a sum of random amounts shown before they are drawn.
    /// </summary>
    [Serializable]
    public struct FloatMinMax
    {
        public float min;
        public float max;

        public FloatMinMax(float value)
        {
            min = value;
            max = value;
        }

        public FloatMinMax(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public static FloatMinMax operator +(FloatMinMax a, float b)
        {
            return new FloatMinMax(a.min + b, a.max + b);
        }

        /// <summary>
        /// Widens the range by everything the distribution can give.
        /// </summary>
        public static FloatMinMax operator +(FloatMinMax a, ProbabilityDistribution b)
        {
            return new FloatMinMax(a.min + b.minValue, a.max + b.maxValue);
        }

        /// <summary>
        /// "5" when min and max show the same, otherwise "2–7" with an en dash, so a "-" in the
        /// text is always a minus sign.
        /// </summary>
        public string ToString(string format)
        {
            string minText = min.ToString(format);
            string maxText = max.ToString(format);
            return minText == maxText ? minText : minText + "\u2013" + maxText;
        }
    }
}
