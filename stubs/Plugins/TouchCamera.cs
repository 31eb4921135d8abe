// Stand-in for BitBenderGames Mobile Touch Camera: its components, which the game only enables, disables and destroys.
using UnityEngine;

namespace BitBenderGames
{
    public class TouchInputController : MonoBehaviour { }
    public class MobileTouchCamera : MonoBehaviour { }
    public class MobileTouchPickable : MonoBehaviour { }
}
