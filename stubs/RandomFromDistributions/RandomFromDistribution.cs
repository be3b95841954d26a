// Stand-in for Random From Distributions (Unity asset): RandomFromDistribution, sampling on UnityEngine.Random.
using System;

public static class RandomFromDistribution
{
	/// <summary>
	/// The share of normal samples that fall inside a range, as used by the range samplers.
	/// </summary>
	public enum ConfidenceLevel_e
	{
		Confidence_80,
		Confidence_90,
		Confidence_95,
		Confidence_98,
		Confidence_99,
		Confidence_99_8,
		Confidence_99_9
	}

	/// <summary>
	/// How many standard deviations from the mean hold the given share of samples (two-sided).
	/// </summary>
	static float StandardDeviations(ConfidenceLevel_e confidence)
	{
		switch (confidence)
		{
			case ConfidenceLevel_e.Confidence_80: return 1.2816f;
			case ConfidenceLevel_e.Confidence_90: return 1.6449f;
			case ConfidenceLevel_e.Confidence_95: return 1.9600f;
			case ConfidenceLevel_e.Confidence_98: return 2.3263f;
			case ConfidenceLevel_e.Confidence_99: return 2.5758f;
			case ConfidenceLevel_e.Confidence_99_8: return 3.0902f;
			default: return 3.2905f;
		}
	}

	/// <summary>
	/// A normal sample by the Box-Muller transform.
	/// </summary>
	static float RandomNormalDistribution(float mean, float stdDev)
	{
		float u1 = 1f - UnityEngine.Random.value; // in (0, 1], so the log is finite
		float u2 = UnityEngine.Random.value;
		double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
		return mean + stdDev * (float)z;
	}

	/// <summary>
	/// A normal sample centred between min and max, whose spread puts the confidence share of samples
	/// inside the range; samples outside it are drawn again.
	/// </summary>
	public static float RandomRangeNormalDistribution(float min, float max, ConfidenceLevel_e confidence)
	{
		float mean = (min + max) / 2f;
		float stdDev = (max - min) / 2f / StandardDeviations(confidence);
		if (stdDev <= 0f)
			return mean;
		float value;
		do
		{
			value = RandomNormalDistribution(mean, stdDev);
		} while (value < min || value > max);
		return value;
	}
}
