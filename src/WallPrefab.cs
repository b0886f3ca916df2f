using UnityEngine;

namespace BoplGooSwap
{
    // The wall platform that AbilityRegistry builds and WallManager places. Null until the
    // abilities are built.
    internal static class WallPrefab
    {
        public static GameObject Prefab;
    }
}
