using UnityEngine;

namespace BoplGooSwap
{
    // State carried from the Wall's Spike Prefix onwards: built from the grounded player's
    // facing state at cast. Casts without a plan run untouched.
    internal sealed class WallPlan
    {
        public StickyRoundedRectangle Ground;   // the platform the player stood on
        public Vec2 Surface;                    // point on that platform, ahead of the player
        public Vec2 Normal;                     // the platform's outward normal there
        /// <summary>
        /// Place uses this to keep one wall per player.
        /// </summary>
        public int OwnerId;
    }
}
