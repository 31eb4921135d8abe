/*
 * Draws the BoxCollider's world bounds as a half-transparent cyan box in the editor Scene view.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class BoxColliderVisual : MonoBehaviour
{
  private BoxCollider collider;

  protected void OnDrawGizmos()
  {
    if (collider == null)
      collider = GetComponent<BoxCollider>();

    Gizmos.color = Color.cyan / 2f;

    Gizmos.DrawCube(collider.bounds.center, collider.bounds.size);
  }
}
