/*
 * Serialized private fields hold the settings and read-only properties hand them out, so code
 * reads them but never changes them at runtime. Field initializers are only the defaults a new
 * asset starts with, and values saved in the asset override them. Layer wraps one serialized layer
 * index.
 */
using System;
using UnityEngine;

/// <summary>
/// Game settings asset: tags and layers of both teams, rewards, camera flight, debug defaults,
/// pooling and ads.
/// </summary>
public class GameSetup : ScriptableObject
{
	#region # TEAMS #

	[SerializeField]
	private string _allyTag = "Knight";

	[SerializeField]
	private string _enemyTag = "Enemy";

	/// <summary>
	/// The Layer objects are created up front so a new asset never holds null here; each index
	/// starts at 0.
	/// </summary>
	[SerializeField]
	private Layer _allyUnitLayer = new Layer();

	[SerializeField]
	private Layer _enemyUnitLayer = new Layer();

	[SerializeField]
	private Layer _allyDamageLayer = new Layer();

	[SerializeField]
	private Layer _enemyDamageLayer = new Layer();

	// What each team's weapons hit
	[SerializeField]
	private LayerMask _allyTargetLayer;

	/// <summary>
	/// A LayerMask left unset is 0, which matches no layer.
	/// </summary>
	[SerializeField]
	private LayerMask _enemyTargetLayer;

	#endregion

	#region # REWARDS #

	/// <summary>
	/// Both rewards are 0 until set in the asset.
	/// </summary>
	[SerializeField]
	private int _loseMatchGoldReward;

	[SerializeField]
	private int _winReplayLevelReward;

	#endregion

	#region # CAMERA #

	[SerializeField]
	private float _cameraMovementAcceleration = 20;

	[SerializeField]
	private float _cameraRotationAcceleration = 180;

	[SerializeField]
	private float _cameraRotationDelay = 0.5f;

	#endregion

	#region # DEBUG #

	[SerializeField]
	private bool _enableIngameDebugMenu;

	[SerializeField]
	private bool _enableUnitControlling;

	[SerializeField]
	private bool _useAreaMode;

	[SerializeField]
	private int _cloneAmount;

	[SerializeField]
	private bool _disableShadows;

	[SerializeField]
	private bool _disableAnimators;

	/// <summary>
	/// The defaults here are 2 for the look-target frequency, 30 for the frame rate and 1 for the
	/// resolution.
	/// </summary>
	[SerializeField]
	private float _lookTargetFrequency = 2;

	[SerializeField]
	private bool _onlyTargetWhenKilled;

	[SerializeField]
	private int _frameRate = 30;

	[SerializeField]
	private float _resolution = 1;

	#endregion

	#region # GAME #

	[SerializeField]
	private bool _pooling;

	[SerializeField]
	private PhysicMaterial _ragdollMaterial;

	[SerializeField]
	private AudioClip _hitmarkAudio;

	// Seconds between two rewarded ads
	[SerializeField]
	private float _adsTimeLimit;

	[SerializeField]
	private bool _alwaysShowAds;

	/// <summary>
	/// This references another asset and stays null until assigned in the inspector.
	/// </summary>
	[SerializeField]
	private GameDatabase _database;

	#endregion

	#region # PROPERTIES #

	/// <summary>
	/// Each getter returns its field unchanged, and a Layer comes back as the same object the asset
	/// holds.
	/// </summary>
	public string AllyTag { get { return _allyTag; } }
	public string EnemyTag { get { return _enemyTag; } }
	public Layer AllyUnitLayer { get { return _allyUnitLayer; } }
	public Layer EnemyUnitLayer { get { return _enemyUnitLayer; } }
	public Layer AllyDamageLayer { get { return _allyDamageLayer; } }
	public Layer EnemyDamageLayer { get { return _enemyDamageLayer; } }
	public LayerMask AllyTargetLayer { get { return _allyTargetLayer; } }
	public LayerMask EnemyTargetLayer { get { return _enemyTargetLayer; } }
	public int LoseMatchGoldReward { get { return _loseMatchGoldReward; } }
	public int WinReplayLevelReward { get { return _winReplayLevelReward; } }
	public float CameraMovementAcceleration { get { return _cameraMovementAcceleration; } }
	public float CameraRotationAcceleration { get { return _cameraRotationAcceleration; } }
	public float CameraRotationDelay { get { return _cameraRotationDelay; } }
	public bool EnableIngameDebugMenu { get { return _enableIngameDebugMenu; } }
	public bool EnableUnitControlling { get { return _enableUnitControlling; } }
	public bool UseAreaMode { get { return _useAreaMode; } }
	public int CloneAmount { get { return _cloneAmount; } }
	public bool DisableShadows { get { return _disableShadows; } }
	public bool DisableAnimators { get { return _disableAnimators; } }
	public float LookTargetFrequency { get { return _lookTargetFrequency; } }
	public bool OnlyTargetWhenKilled { get { return _onlyTargetWhenKilled; } }
	public int FrameRate { get { return _frameRate; } }
	public float Resolution { get { return _resolution; } }
	public bool Pooling { get { return _pooling; } }
	public PhysicMaterial RagdollMaterial { get { return _ragdollMaterial; } }
	public AudioClip HitmarkAudio { get { return _hitmarkAudio; } }
	public float AdsTimeLimit { get { return _adsTimeLimit; } }
	public bool AlwaysShowAds { get { return _alwaysShowAds; } }
	public GameDatabase Database { get { return _database; } }

	#endregion

	#region # CLASSES #

	/// <summary>
	/// Serializable lets Unity store this class inline in the asset. Unity layers are numbered 0 to
	/// 31, and the stored index is returned as is.
	/// </summary>
	[Serializable]
	public class Layer
	{
		[SerializeField]
		private int _layerIndex;

		public int LayerIndex { get { return _layerIndex; } }
	}

	#endregion
}
