// Stand-in for the Unity engine's 2D physics components (Rigidbody2D, Collider2D): markers on an
// object; nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody2D : Component { }

    public class Collider2D : Behaviour { }
}
