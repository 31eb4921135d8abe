using System;
using UnityEngine;

/// <summary>
/// Game content asset: the campaign levels, the upgrade tables, the flag prefab and the loading
/// screen's pictures and hints. The match being set up lives in the static Match.
/// </summary>
public class GameDatabase : ScriptableObject
{
	#region # MATCH #

	// The match the menu set up; it outlives scene loads
	public static MatchSetup Match = new MatchSetup();

	#endregion

	#region # CONFIG #

	[SerializeField]
	private LevelBananaData[] _levels = new LevelBananaData[0];

	[SerializeField]
	private UpgradeLevels _attackLevels = new UpgradeLevels();

	[SerializeField]
	private UpgradeLevels _healthLevels = new UpgradeLevels();

	[SerializeField]
	private UpgradeLevels _speedLevels = new UpgradeLevels();

	[SerializeField]
	private Flag _flagPrefab;

	// Resources paths of the loading screen sprites
	[SerializeField]
	private string[] _loadingImages = new string[0];

	[SerializeField]
	private string[] _loadingHints = new string[0];

	#endregion

	#region # PROPERTIES #

	public LevelBananaData[] Levels { get { return _levels; } }
	public UpgradeLevels AttackLevels { get { return _attackLevels; } }
	public UpgradeLevels HealthLevels { get { return _healthLevels; } }
	public UpgradeLevels SpeedLevels { get { return _speedLevels; } }
	public Flag FlagPrefab { get { return _flagPrefab; } }
	public string GetLoadingImage { get { return _loadingImages[UnityEngine.Random.Range(0, _loadingImages.Length)]; } }
	public string GetLoadingHint { get { return _loadingHints[UnityEngine.Random.Range(0, _loadingHints.Length)]; } }

	#endregion

	#region # CLASSES #

	[Serializable]
	public class MatchSetup
	{
		public enum menuMode { None, Levels, NextLevel, RematchLevel, RematchCustom, Multiplayer }

		// 0 and above a campaign level, -1 a custom battle, -2 multiplayer
		public int Level;
		public Special SpecialA;
		public string Scene;
		public menuMode MenuMode;
	}

	[Serializable]
	public class UpgradeLevels
	{
		// Percent added by each upgrade level
		[SerializeField]
		private float[] _levels = new float[0];

		public float Level(int i)
		{
			return _levels[i];
		}
	}

	#endregion
}
