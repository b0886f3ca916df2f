using UnityEngine;

namespace BoplGooSwap
{
    // Draws the mod's icons and sprites procedurally, one texture per image.
    internal static class IconFactory
    {
        private const float IconScale = 0.75f;

        private static Sprite _gooBlob;
        private static Sprite _white;
        private static Sprite _mirrorField;
        private static Sprite _wall;

        // The sparkle drawn over the thrown slimeball.
        public static Sprite SlimeballShineSprite;

        private const float BallScale = 0.42f;
        private static Sprite _gooDrop;

        // Goo icon: a green blob with a few smaller lobes hanging below it,
        // set against the same base bubble as the other icons.
        public static Sprite MakeGooIcon(Sprite reference)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;
            var body = new Color32(110, 220, 80, 255);
            var edge = new Color32(25, 95, 40, 255);
            var shine = new Color32(220, 255, 200, 255);

            Fill(px, size, size, (x, y) =>
            {
                // Dividing by IconScale widens the range to about ±0.667, so OverBubble's 0.49
                // edge lies 0.3675 of the texture width from the center, leaving a transparent
                // margin.
                float nx = ((x - c) / size) / IconScale, ny = ((y - c) / size) / IconScale;
                // Blob shapes are laid out in a space 1/0.6 times larger, so a radius of 0.3 there
                // is 0.18 in bubble units and the glyph stays inside the 0.42 fill.
                float fx = nx / 0.6f, fy = ny / 0.6f - 0.04f;
                float blob = Mathf.Min(Dist(fx, fy, 0f, 0.02f, 0.3f), Dist(fx, fy, -0.2f, -0.22f, 0.11f),
                                       Mathf.Min(Dist(fx, fy, 0.16f, -0.28f, 0.09f),
                                                 Dist(fx, fy, 0.02f, -0.34f, 0.06f)));
                Color32 glyph = ShadeBlob(blob, fx, fy, body, edge, shine);
                // size * IconScale is the number of pixels per normalized unit, so OverBubble's
                // feather works out to 1.5 texture pixels.
                return OverBubble(nx, ny, size * IconScale, glyph);
            });
            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // Mirror-field icon: a round mirror, bright ring and a glint with a
        // swap arrow pair on its face.
        public static Sprite MakeMirrorIcon(Sprite reference)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;
            var silver = new Color32(235, 245, 255, 255);
            var glass = new Color32(190, 230, 255, 255);
            var glint = new Color32(255, 255, 255, 255);
            var arrow = new Color32(30, 90, 150, 255);
            const float r = 0.215f;

            Fill(px, size, size, (x, y) =>
            {
                float nx = ((x - c) / size) / IconScale, ny = ((y - c) / size) / IconScale;
                float d = Mathf.Sqrt(nx * nx + ny * ny);
                var disc = new Color32(0, 0, 0, 0);
                // Silver ring from r to r + 0.04, glass inside it.
                if (d < r + 0.04f)
                {
                    disc = d > r ? silver : glass;
                    float diag = nx + ny;
                    if (d <= r && ((diag > -0.16f && diag < -0.11f) || (diag > -0.07f && diag < -0.045f)))
                        disc = glint;
                    // Scaling by 1.7 shrinks the arrows to 1/1.7 of their size; the upper one
                    // points right, the lower one left.
                    if (d <= r && (InArrow(nx * 1.7f, (ny - 0.055f) * 1.7f, 1) || InArrow(nx * 1.7f, (ny + 0.055f) * 1.7f, -1)))
                        disc = arrow;
                }
                return OverBubble(nx, ny, size * IconScale, disc);
            });
            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // The in-game mirror field: a thin bright ring around a soft haze
        // that grows denser toward the edge, with two diagonal glints.
        public static Sprite MirrorField()
        {
            // Unity's == null also treats a destroyed sprite as missing, so the cache rebuilds it.
            if (_mirrorField != null) return _mirrorField;
            // 256 pixels at 256 pixels per unit makes this sprite exactly one world unit wide,
            // which PlaceVisual relies on when it scales the visual by the field's diameter.
            const int size = 256;
            var px = NewBuffer(size, size);

            Fill(px, size, size, (x, y) =>
            {
                // Sampling at pixel centers keeps the disc symmetric; the corners lie outside d =
                // 0.5 and stay transparent.
                float nx = (x + 0.5f) / size - 0.5f, ny = (y + 0.5f) / size - 0.5f;
                float d = Mathf.Sqrt(nx * nx + ny * ny);
                if (d > 0.5f) return new Color32(0, 0, 0, 0);

                // Haze alpha runs from 0.10 at the center to 0.38 at d = 0.465; a glint band adds
                // 0.22, and the sum is clamped below.
                float a;
                // Ring alpha ramps from 0 at d = 0.5 to the full 0.95 at d = 0.488.
                if (d > 0.465f)
                {
                    // The ring: thin, bright and pinned to the very edge.
                    a = 0.95f * Mathf.Clamp01((0.5f - d) / 0.012f);
                }
                else
                {
                    // A haze that falls away toward the center and grows
                    // toward the edge, over the whole square.
                    a = 0.10f + 0.28f * Mathf.Pow(d / 0.465f, 3f);

                    // Two soft diagonal glints on the face, so it reads as a
                    // mirror surface at a glance.
                    float diag = nx + ny;
                    // nx + ny is constant along lines running down to the right, so these bands
                    // are diagonal stripes across the lower-left half.
                    if ((diag > -0.30f && diag < -0.25f) || (diag > -0.19f && diag < -0.165f))
                        a += 0.22f;
                }
                return new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(a) * 255f));
            });
            _mirrorField = Finish(px, size, size, size, new Vector2(0.5f, 0.5f));
            return _mirrorField;
        }

        // Icon over the shared base bubble: a rounded bar standing upright
        // on a horizontal base. Same shades as the goo icon: dark edge,
        // bright fill and a light highlight stripe.
        public static Sprite MakeWallIcon(Sprite reference)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;
            var body = new Color32(110, 220, 80, 255);
            var edge = new Color32(25, 95, 40, 255);
            var shine = new Color32(220, 255, 200, 255);

            Fill(px, size, size, (x, y) =>
            {
                float nx = ((x - c) / size) / IconScale, ny = ((y - c) / size) / IconScale;
                var glyph = new Color32(0, 0, 0, 0);

                // An upright bar over a small horizontal base, with a dark
                // edge, bright fill and a light stripe as the highlight.
                float bar = RoundRect(nx, ny, 0f, 0.02f, 0.085f, 0.27f, 0.045f);
                float grip = RoundRect(nx, ny, 0f, -0.26f, 0.22f, 0.035f, 0.035f);
                float d = Mathf.Min(bar, grip);
                // The edge band spans -0.020 to 0.010, so the outline straddles the shape's
                // border.
                if (d < 0.010f)
                {
                    glyph = d > -0.020f ? edge : body;
                    if (d <= -0.020f && nx > -0.055f && nx < -0.030f && ny > -0.14f && ny < 0.22f)
                        glyph = shine;
                }

                return OverBubble(nx, ny, size * IconScale, glyph);
            });

            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // Signed distance to a rounded rectangle centered at (cx, cy) with
        // half extents (hx, hy) and corner radius r.
        private static float RoundRect(float x, float y, float cx, float cy, float hx, float hy, float r)
        {
            // Valid for r up to the smaller half extent; the result is negative inside, zero on
            // the edge and positive outside.
            float qx = Mathf.Abs(x - cx) - (hx - r);
            float qy = Mathf.Abs(y - cy) - (hy - r);
            float ax = Mathf.Max(qx, 0f), ay = Mathf.Max(qy, 0f);
            return Mathf.Sqrt(ax * ax + ay * ay) + Mathf.Min(Mathf.Max(qx, qy), 0f) - r;
        }

        // The wall sprite: a rounded bar standing upright, filling a narrow
        // texture. Pale grey fill with a vertical glint and a few pits.
        public static Sprite WallSprite()
        {
            if (_wall != null) return _wall;
            const int w = 32, h = 192;
            var px = NewBuffer(w, h);

            Fill(px, w, h, (x, y) =>
            {
                float pixelX = x + 0.5f, pixelY = y + 0.5f;
                // Center and half extents equal half the texture, so the bar fills the 32 x 192
                // texture: one world unit wide and six tall at 32 per unit.
                float d = RoundRect(pixelX, pixelY, 16f, 96f, 16f, 96f, 6f);
                float coverage = Mathf.Clamp01(0.5f - d);   // one pixel of feather
                if (coverage <= 0f) return new Color32(0, 0, 0, 0);

                float tone;
                // d is in pixels here, so the rim is the outer 2.5 pixels plus the feather.
                if (d > -2.5f)
                {
                    // The outer rim is dark.
                    tone = 120f;
                }
                else
                {
                    // Vertical gradient over a paler fill.
                    float t = pixelY / h;
                    // t runs from 0 at the bottom to 1 at the top, so tone goes from 200 to 245.
                    tone = Mathf.Lerp(200f, 245f, t);

                    // A soft vertical glint along the left side.
                    if (pixelX > 6f && pixelX < 10f && pixelY > 14f && pixelY < h - 14f)
                        tone = 255f;

                    // Pits on the face, small enough that the bar
                    // still reads as a bar and not a honeycomb.
                    tone = WallBubble(tone, pixelX, pixelY, 21f, 150f, 3.2f);
                    tone = WallBubble(tone, pixelX, pixelY, 19f, 96f, 2.4f);
                    tone = WallBubble(tone, pixelX, pixelY, 22f, 44f, 3.6f);
                }

                byte v = (byte)Mathf.Clamp(Mathf.RoundToInt(tone), 0, 255);
                return new Color32(v, v, v, (byte)Mathf.RoundToInt(255f * coverage));
            });

            _wall = Finish(px, w, h, w, new Vector2(0.5f, 0.5f));
            return _wall;
        }

        // One pit of the wall sprite: a bright rim around a slightly lighter
        // inside.
        private static float WallBubble(float shade, float x, float y, float cx, float cy, float r)
        {
            float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
            // The rim ring is 1.4 pixels wide, centered on radius r.
            if (Mathf.Abs(d - r) < 0.7f) return 255f;           // bright rim
            if (d < r) return Mathf.Min(255f, shade + 14f);     // a little lighter inside
            return shade;
        }

        // Held slimeball: the jelly ball with its highlight and a drip
        // hanging below it.
        public static Sprite MakeSlimeballHeld(Sprite reference)
        {
            return DrawJelly(reference, highlight: true, drip: true);
        }

        // Thrown slimeball: the plain jelly ball, without highlight or drip.
        // The highlight is drawn as a separate sparkle sprite, which is
        // cached alongside.
        public static Sprite MakeSlimeballThrown(Sprite reference)
        {
            // Each call builds a new sparkle and replaces the previous one in
            // SlimeballShineSprite.
            SlimeballShineSprite = MakeShine(reference);
            return DrawJelly(reference, highlight: false, drip: false);
        }

        private static Sprite MakeShine(Sprite reference)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;
            Fill(px, size, size, (x, y) =>
            {
                // Same BallScale mapping and size as DrawJelly for the same reference, so the
                // sparkle sits where the held sprite draws its highlight.
                float nx = ((x - c) / size) / BallScale, ny = ((y - c) / size) / BallScale;
                if (!Highlight(nx, ny))
                    return new Color32(255, 255, 255, 0);
                return new Color32(255, 255, 255, 235);
            });
            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // A soft white oval a little above and left of the body center, its
        // long axis running upward toward the right.
        private static bool Highlight(float nx, float ny)
        {
            float dx = nx + 0.11f, dy = ny - 0.16f;
            // (0.82, 0.57) is close to a unit vector about 35 degrees above the x axis; the oval's
            // half axes are 0.085 along it and 0.04 across.
            float u = (dx * 0.82f + dy * 0.57f) / 0.085f;    // along
            float v = (-dx * 0.57f + dy * 0.82f) / 0.04f;    // across
            bool oval = u * u + v * v < 1f;
            // A small round spot on the ball's left side belongs to the
            // highlight too.
            bool groove = Dist(nx, ny, -0.215f, 0.045f, 0.022f) < 0f;
            return oval || groove;
        }

        // One jelly shader for the held and thrown balls: a ball of radius
        // 0.34 with a slight wobble on its edge and an optional drip, a dark
        // rim, lighter below and darker above, with three small bubbles.
        private static Sprite DrawJelly(Sprite reference, bool highlight, bool drip)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;

            Fill(px, size, size, (x, y) =>
            {
                float nx = ((x - c) / size) / BallScale, ny = ((y - c) / size) / BallScale;
                float angle = Mathf.Atan2(ny, nx);

                // The radius wobbles by at most 0.02 around 0.34, with five and nine lobes.
                float local = 0.34f + 0.012f * Mathf.Sin(angle * 5f + 1f) + 0.008f * Mathf.Sin(angle * 9f);
                float d = Mathf.Sqrt(nx * nx + ny * ny) - local;
                // SmoothMin with k = 0.09 fuses the drip circle under the ball into a neck instead
                // of a hard join.
                if (drip) d = SmoothMin(d, Dist(nx, ny, 0.03f, -0.38f, 0.045f), 0.09f);

                // d * size * BallScale converts d to pixels; the edge is feathered over 1.5 pixels
                // and pushed 0.006 outward, so alpha is 0.5 at d = 0.006.
                float coverage = Mathf.Clamp01((0.006f - d) * size * BallScale / 1.5f + 0.5f);
                if (coverage <= 0f) return new Color32(0, 0, 0, 0);

                float tone;
                if (d > -0.03f)
                {
                    // A dark rim all around the ball.
                    tone = 110f;
                }
                else
                {
                    // Tone runs from 250 at ny = 0.34 to 190 at ny = -0.34.
                    float grad = Mathf.Clamp01(Mathf.InverseLerp(0.34f, -0.34f, ny));
                    tone = Mathf.Lerp(250f, 190f, grad);
                    // A band just inside the rim on the lower half is lifted by 38, capped at 255.
                    if (d > -0.075f && ny < -0.02f) tone = Mathf.Min(255f, tone + 38f);

                    tone = Bubble(tone, nx, ny, 0.09f, -0.04f, 0.04f);
                    tone = Bubble(tone, nx, ny, -0.10f, -0.13f, 0.024f);
                    tone = Bubble(tone, nx, ny, 0.15f, 0.10f, 0.020f);
                    // The highlight is applied last so it covers the bubbles.
                    if (highlight && Highlight(nx, ny)) tone = 255f;
                }

                byte v = (byte)Mathf.Clamp(Mathf.RoundToInt(tone), 0, 255);
                return new Color32(v, v, v, (byte)Mathf.RoundToInt(255f * coverage));
            });

            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // One small bubble: a bright ring around a slightly lighter inside.
        private static float Bubble(float shade, float nx, float ny, float cx, float cy, float r)
        {
            float d = Mathf.Sqrt((nx - cx) * (nx - cx) + (ny - cy) * (ny - cy));
            if (Mathf.Abs(d - r) < 0.006f) return 255f;
            if (d < r) return Mathf.Min(255f, shade + 14f);
            return shade;
        }

        private static float SmoothMin(float a, float b, float k)
        {
            // h is 1 when a equals b and 0 once they differ by k or more, so the result drops at
            // most k/4 below Min, 0.0225 for k = 0.09, and equals Min elsewhere.
            float h = Mathf.Max(k - Mathf.Abs(a - b), 0f) / k;
            return Mathf.Min(a, b) - h * h * k * 0.25f;
        }

        // A small round drop of goo: a dark rim around a pale body with a
        // white shine on its upper left.
        public static Sprite GooDrop()
        {
            if (_gooDrop != null) return _gooDrop;
            const int size = 32;
            var px = NewBuffer(size, size);

            Fill(px, size, size, (x, y) =>
            {
                float nx = (x + 0.5f) / size - 0.5f, ny = (y + 0.5f) / size - 0.5f;
                float d = Mathf.Sqrt(nx * nx + ny * ny) - 0.42f;
                // Alpha is 0.5 at d = 0.01, with the feather spread over 1.5 of the 32 pixels.
                float coverage = Mathf.Clamp01((0.01f - d) * size / 1.5f + 0.5f);
                if (coverage <= 0f) return new Color32(0, 0, 0, 0);
                // The rim is the outer 0.10 of the width, about 3 of 32 pixels.
                byte v = d > -0.10f ? (byte)150
                                    : (Dist(nx, ny, -0.1f, 0.1f, 0.1f) < 0f ? (byte)255 : (byte)235);
                return new Color32(v, v, v, (byte)Mathf.RoundToInt(255f * coverage));
            });

            // 32 pixels at 32 per unit makes the drop one world unit wide.
            _gooDrop = Finish(px, size, size, size, new Vector2(0.5f, 0.5f));
            return _gooDrop;
        }

        public static Sprite MakeSwapIcon(Sprite reference)
        {
            int size = PickSize(reference, out float ppu);
            var px = NewBuffer(size, size);
            float c = size * 0.5f;
            var left = new Color32(80, 190, 255, 255);
            var right = new Color32(255, 150, 70, 255);
            var edge = new Color32(25, 25, 45, 255);
            var arrow = new Color32(245, 245, 255, 255);

            Fill(px, size, size, (x, y) =>
            {
                float nx = ((x - c) / size) / IconScale, ny = ((y - c) / size) / IconScale;
                // Ball centers are 0.48 apart with radius 0.20, leaving a 0.08 gap.
                float dl = Dist(nx, ny, -0.24f, 0f, 0.20f);
                float dr = Dist(nx, ny, 0.24f, 0f, 0.20f);
                bool upperArrow = InArrow(nx, ny - 0.07f, 1f), lowerArrow = InArrow(nx, ny + 0.07f, -1f);
                // Arrows are tested first so they draw over the balls.
                if (upperArrow || lowerArrow) return arrow;
                if (dl < 0f || dr < 0f)
                {
                    float d = Mathf.Min(dl, dr);
                    var shade = dl < dr ? left : right;
                    // The outer 0.025 inside each ball is edge; with the ring below, the outline
                    // is 0.045 thick.
                    return d > -0.025f ? edge : shade;
                }
                // Dark edge ring around each ball.
                if (dl < 0.02f || dr < 0.02f) return edge;
                return new Color32(0, 0, 0, 0);
            });
            return Finish(px, size, size, ppu, new Vector2(0.5f, 0.5f));
        }

        // A wide dome of goo standing on its base, with a wobbling top edge.
        public static Sprite GooBlob()
        {
            if (_gooBlob != null) return _gooBlob;
            const int w = 128, h = 64;
            var px = NewBuffer(w, h);
            // Light body, a grey rim along the dome's edge and a white sheen
            // on its upper left.
            var body = new Color32(240, 240, 240, 255);
            var edge = new Color32(160, 160, 160, 255);
            var shine = new Color32(255, 255, 255, 255);
            Fill(px, w, h, (x, y) =>
            {
                float nx = ((x + 0.5f) / w) * 2f - 1f;          // -1..1
                float ny = (y + 0.5f) / h;                       // 0 bottom .. 1 top
                // Height is 0.85 of the texture at the center, wobbling by up to 0.12, and falls
                // to 0 at both sides.
                float dome = Mathf.Sqrt(Mathf.Max(0f, 1f - nx * nx)) * (0.85f + 0.12f * Mathf.Sin(nx * 9f));
                float d = ny - dome;
                if (d > 0f) return new Color32(0, 0, 0, 0);
                // The rim is measured vertically, so it is 6.4 of 64 pixels thick on top and
                // thinner where the side is steep.
                Color32 c = d > -0.10f ? edge : body;
                if (d <= -0.10f && ny > dome - 0.34f && nx > -0.55f && nx < -0.15f && ny > 0.22f)
                    c = shine;
                return c;
            });
            // The bottom-center pivot stands the dome on the point where it is placed; 128 per
            // unit makes it one unit wide and half a unit tall.
            _gooBlob = Finish(px, w, h, w, new Vector2(0.5f, 0f));
            return _gooBlob;
        }

        public static Sprite WhiteSquare()
        {
            if (_white != null) return _white;
            var px = NewBuffer(4, 4);
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
            _white = Finish(px, 4, 4, 4f, new Vector2(0.5f, 0.5f));
            return _white;
        }

        // Matches the reference sprite's width, clamped to 64..256 pixels,
        // and scales pixels per unit so the result keeps the reference's
        // size in the world.
        private static int PickSize(Sprite reference, out float ppu)
        {
            // Without a reference the sprite is 128 pixels at 100 per unit, 1.28 world units wide.
            int size = 128;
            ppu = 100f;
            if (reference != null)
            {
                // Max(1, w) keeps the division below from dividing by zero for an empty rect.
                float w = Mathf.Max(1f, reference.rect.width);
                size = Mathf.Clamp(Mathf.RoundToInt(w), 64, 256);
                // Pixels per unit scale with size / w so the world size stays that of the
                // reference: a 300-pixel reference at 100 per unit gives 256 pixels at about 85.3
                // per unit.
                ppu = reference.pixelsPerUnit * (size / w);
            }
            return size;
        }

        private static Color32[] NewBuffer(int w, int h) { return new Color32[w * h]; }

        private static void Fill(Color32[] px, int w, int h, System.Func<int, int, Color32> shader)
        {
            // Rows run bottom to top, the order SetPixels32 expects, so y = 0 is the bottom row.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    px[y * w + x] = shader(x, y);
        }

        private static Sprite Finish(Color32[] px, int w, int h, float ppu, Vector2 pivot)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.SetPixels32(px);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            // No mipmaps, and the texture stays readable on the CPU.
            tex.Apply(false, false);
            // HideAndDontSave keeps the texture out of the hierarchy and from being unloaded with
            // scenes; it lives until destroyed explicitly.
            tex.hideFlags = HideFlags.HideAndDontSave;
            var s = Sprite.Create(tex, new Rect(0, 0, w, h), pivot, ppu);
            s.hideFlags = HideFlags.HideAndDontSave;
            return s;
        }

        private static float Dist(float x, float y, float cx, float cy, float r)
        {
            float dx = x - cx, dy = y - cy;
            return Mathf.Sqrt(dx * dx + dy * dy) - r;
        }

        // Sets a glyph over the shared base bubble: a blue fill with a darker
        // outline ring, feathered at the edge. `nx, ny` are normalized to
        // [-0.5, 0.5].
        private static Color32 OverBubble(float nx, float ny, float size, Color32 glyph)
        {
            float d = Mathf.Sqrt(nx * nx + ny * ny);
            float aa = 1f / size;
            if (d > 0.49f) return new Color32(0, 0, 0, 0);
            Color32 bg;
            // The glyph shows only inside d < 0.42; beyond it the outline ring always covers it,
            // and transparent glyph pixels fall through to the bubble fill.
            if (glyph.a > 0 && d < 0.42f) bg = glyph;
            else if (d > 0.42f) bg = new Color32(18, 87, 135, 255);     // outline ring
            else bg = new Color32(60, 173, 246, 255);                    // bubble fill
            // Coverage falls from 1 to 0 over 1.5 pixels inside the 0.49 edge; for a 128-pixel
            // icon aa is 1/96, so the ramp starts near d = 0.474.
            float cov = Mathf.Clamp01((0.49f - d) / (1.5f * aa));
            bg.a = (byte)Mathf.RoundToInt(bg.a * cov);
            return bg;
        }

        // Goo glyph: a blob with a dark edge and a shine patch on its upper
        // left.
        private static Color32 ShadeBlob(float d, float nx, float ny, Color32 body, Color32 edge, Color32 shine)
        {
            // d is in the blob's scaled space; the edge band runs from -0.035 to 0.015, straddling
            // the blob's border.
            if (d > 0.015f) return new Color32(0, 0, 0, 0);
            if (d > -0.035f) return edge;
            if (nx < -0.04f && nx > -0.17f && ny > 0.08f && ny < 0.22f) return shine;
            return body;
        }

        // A small arrow pointing along dir: a thin shaft with a triangular
        // head.
        private static bool InArrow(float x, float y, float dir)
        {
            float sx = x * dir;
            // A dir of -1 mirrors the arrow along x.
            bool shaft = sx > -0.17f && sx < 0.08f && Mathf.Abs(y) < 0.018f;
            // The head overlaps the shaft from 0.04 to 0.08 and narrows from a half height of
            // 0.088 at its base to 0 at 0.20.
            bool head = sx >= 0.04f && sx <= 0.20f && Mathf.Abs(y) < (0.20f - sx) * 0.55f;
            return shaft || head;
        }
    }
}
