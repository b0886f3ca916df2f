namespace BoplGooSwap
{
    // Tags the object that carries the Wall ability, so its CastSpike can be told apart from
    // every other caller.
    internal sealed class WallMarker : UnityEngine.MonoBehaviour
    {
    }
}
