using UnityEngine;

namespace BoplGooSwap;

/// <summary>
/// Sound helper shared by the mod's abilities.
/// </summary>
internal static class Sfx
{
    /// <summary>Plays one of the game's sounds by name, ignoring any failure.</summary>
    public static void Play(string sound)
    {
        // Any failure is swallowed, so a missing sound or AudioManager never stops the caller.
        try { AudioManager.Get().Play(sound); } catch (System.Exception) { }
    }
}

/// <summary>
/// A player's colour for the goo: the player material's <c>_ShadowColor</c>, made brighter (and more saturated
/// unless it is nearly grey). The black slime is shown light grey, and a green fallback is used when the
/// player or the colour can't be read.
/// </summary>
internal static class PlayerTint
{
    public static Color Get(int playerId)
    {
        // The fallback green, returned when the player or the colour can't be read.
        Color color = new(0.45f, 0.9f, 0.35f, 1f);

        try
        {
            Player player = PlayerHandler.Get().GetPlayer(playerId);
            Material m = player != null ? player.Color : null;

            if (m != null && m.HasProperty("_ShadowColor"))
            {
                // Checked before the colour is read, so black slime players always get light grey.
                if (m.name.StartsWith("blackSlime"))
                    return new Color(0.85f, 0.85f, 0.85f, 1f);

                Color.RGBToHSV(m.GetColor("_ShadowColor"), out float hue, out float saturation, out float value);
                // Near-grey colours keep their saturation instead of being pushed toward a hue.
                // For example, HSV (0.6, 0.3, 0.5) becomes (0.6, 0.6, 0.85).
                if (saturation > 0.15f)
                    saturation = Mathf.Max(saturation, 0.6f);
                value = Mathf.Max(value, 0.85f);

                color = Color.HSVToRGB(hue, saturation, value);
                // Forced opaque whatever the material's alpha.
                color.a = 1f;
            }
        }
        catch (System.Exception) { }

        return color;
    }
}
