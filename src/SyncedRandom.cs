using UnityEngine;

/// <summary>
/// Random numbers from one seeded generator, so both players of a match draw the same values.
/// </summary>
public static class SyncedRandom
{
	private static System.Random _random = new System.Random(0);

	public static void SetSeed(int seed)
	{
		_random = new System.Random(seed);
	}

	// max is exclusive
	public static int Range(int min, int max)
	{
		return _random.Next(min, max);
	}

	// max is inclusive
	public static float Range(float min, float max)
	{
		return min + (float)_random.NextDouble() * (max - min);
	}

	public static Vector3 insideUnitSphere
	{
		get
		{
			Vector3 point;
			do
			{
				point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
			}
			while(point.sqrMagnitude > 1);
			return point;
		}
	}
}
