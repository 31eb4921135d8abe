// Stand-in for Swift Shadows: the blob-shadow component (no drawing).
using UnityEngine;

namespace LostPolygon.SwiftShadows
{
    public class SwiftShadow : MonoBehaviour { }
}
