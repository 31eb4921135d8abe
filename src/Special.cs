using UnityEngine;

/// <summary>
/// A special the player launches on the ground; the components of its prefab do the effect.
/// </summary>
public class Special : MonoBehaviour
{
	#region # CONFIG #

	[SerializeField]
	private Sprite _icon;

	// Added to the tapped point when spawned
	[SerializeField]
	private Vector3 _spawnOffset;

	#endregion

	#region # PROPERTIES #

	public Sprite Icon { get { return _icon; } }
	public Vector3 SpawnOffset { get { return _spawnOffset; } }

	#endregion
}
