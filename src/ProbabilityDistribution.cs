using System;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// A random value between minValue and maxValue, drawn evenly or on a bell curve centred
    /// between them. Draws use SolretorRandom's generator, so a seeded generator repeats them.
    /// </summary>
    [Serializable]
    public class ProbabilityDistribution
    {
        public enum Type { Uniform, Normal_BellCurve }

        public Type type;
        [Tooltip("For Normal_BellCurve: the share of draws that would fall between min and max; draws outside are taken again")]
        public RandomFromDistribution.ConfidenceLevel_e normalConfidence = RandomFromDistribution.ConfidenceLevel_e.Confidence_95;
        public float minValue;
        public float maxValue;

        public ProbabilityDistribution() { }

        /// <summary>
        /// Always gives value.
        /// </summary>
        public ProbabilityDistribution(float value)
        {
            minValue = value;
            maxValue = value;
        }

        public float GetRandomFloat()
        {
            if (type == Type.Normal_BellCurve)
                return RandomFromDistribution.RandomRangeNormalDistribution(minValue, maxValue, normalConfidence);
            return SolretorRandom.Range(minValue, maxValue);
        }

        public int GetRandomInt()
        {
            return Mathf.RoundToInt(GetRandomFloat());
        }
    }
}
