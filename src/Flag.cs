using UnityEngine;

/// <summary>
/// A team flag carried by one unit of the grid.
/// </summary>
public class Flag : MonoBehaviour
{
	[SerializeField]
	private Renderer _renderer;

	public void Setup(Sprite sprite, Character carrier)
	{
		_renderer.material.mainTexture = sprite.texture;

		// Rides at the carrier's flag holder, or at its root without one
		Transform holder = carrier.FlagHolder ? carrier.FlagHolder : carrier.transform;
		transform.SetParent(holder);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}
}
