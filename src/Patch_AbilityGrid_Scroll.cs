using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BoplGooSwap;

/// <summary>
/// The ability selection panel is sized for the stock abilities, so the added ones push the bottom rows off
/// screen. After the game's own update this shows only the rows that fit, moves them up into view, and scrolls
/// one row at a time with the mouse wheel or as the selection moves.
/// </summary>
[HarmonyPatch(typeof(AbilityGrid), nameof(AbilityGrid.Update))]
internal static class Patch_AbilityGrid_Scroll
{
    /// <summary>Distance from the panel's top edge to the first row.</summary>
    private const float TopOffset = 122f;

    /// <summary>Row scrolled to, keyed by the grid's instance id.</summary>
    private static readonly Dictionary<int, int> TopRow = new();

    /// <summary>
    /// Static, so the layout is logged once per session across all grids.
    /// </summary>
    private static bool _logged;

    /// <summary>
    /// Parameters with three leading underscores are the grid's private fields, which Harmony
    /// injects by name.
    /// </summary>
    private static void Postfix(AbilityGrid __instance, AbilityGridEntry[] ___grid,
        RectTransform ___recTrans, float ___entrySize, int ___rows, int ___y)
    {
        try
        {
            if (___grid == null || ___grid.Length == 0 || ___recTrans == null || ___entrySize <= 1f)
                return;

            int cols = Mathf.Max(1, __instance.columns);

            float panelHeight = ___recTrans.rect.height;
            // At least three rows always show. For example, a 500-high panel with 80-unit icons
            // fits (500 - 122) / 80 = 4.7, which floors to 4 rows.
            int visibleRows = Mathf.Max(3, Mathf.FloorToInt((panelHeight - TopOffset) / ___entrySize));
            bool scrolls = ___rows > visibleRows;

            int panelId = __instance.GetInstanceID();
            // A grid not seen before starts at row 0, since TryGetValue leaves the default.
            TopRow.TryGetValue(panelId, out int topRow);

            // Log the layout once.
            if (!_logged)
            {
                _logged = true;
                Plugin.Log.LogInfo($"Ability menu: {___grid.Length} icons, {___rows} rows, " +
                                   $"{visibleRows} fit, panel height {panelHeight}, icon size {___entrySize}.");
            }

            // Wheel
            if (scrolls)
            {
                float scroll = Mouse.current?.scroll.ReadValue().y ?? 0f;
                if (Mathf.Abs(scroll) > 0.01f)
                {
                    // Each wheel tick moves one row whatever its size: up scrolls toward the first
                    // row, down away from it.
                    topRow += scroll > 0f ? -1 : 1;
                    // Here rows - visibleRows is positive because the grid scrolls, so the range
                    // is valid.
                    topRow = Mathf.Clamp(topRow, 0, ___rows - visibleRows);

                    int selRow = __instance.SelectedIcon / cols;
                    // Scrolling pulls the selection into view, keeping its column. Min guards a
                    // partial last row: with 5 columns and 23 icons, row 4 column 4 would be 24
                    // and becomes 22.
                    int keep = Mathf.Clamp(selRow, topRow, topRow + visibleRows - 1);
                    if (keep != selRow)
                    {
                        int selCol = __instance.SelectedIcon % cols;
                        __instance.SelectedIcon = Mathf.Min(keep * cols + selCol, ___grid.Length - 1);
                    }
                }

                // Keyboard or pad moves can take the selection out of view, so the view follows
                // it.
                int selectedRow = __instance.SelectedIcon / cols;
                if (selectedRow < topRow) topRow = selectedRow;
                else if (selectedRow >= topRow + visibleRows) topRow = selectedRow - visibleRows + 1;
                topRow = Mathf.Clamp(topRow, 0, ___rows - visibleRows);
            }
            else
            {
                // Nothing overflows, so every row shows from the first.
                topRow = 0;
            }
            TopRow[panelId] = topRow;

            // Show only the visible rows and move them up into view.
            for (int i = 0; i < ___grid.Length; i++)
            {
                AbilityGridEntry entry = ___grid[i];
                if (entry == null) continue;

                int r = i / cols;
                bool visible = r >= topRow && r < topRow + visibleRows;
                if (entry.gameObject.activeSelf != visible)
                    entry.gameObject.SetActive(visible);

                Vector2 pos = entry.rectTrans.anchoredPosition;
                // Rows are laid out from the top row down. With a 500-high panel, 80-unit icons
                // and a row two below the top, y = 250 - 122 - 160 = -32.
                pos.y = panelHeight / 2f - TopOffset - (r - topRow) * ___entrySize;
                entry.rectTrans.anchoredPosition = pos;
            }

            // Clamped so an out-of-range selection can't index past the grid.
            AbilityGridEntry selected = ___grid[Mathf.Clamp(__instance.SelectedIcon, 0, ___grid.Length - 1)];
            if (__instance.selectionCircle != null && selected != null)
                __instance.selectionCircle.anchoredPosition = selected.rectTrans.anchoredPosition;
        }
        catch (System.Exception e)
        {
            // Logged rather than thrown out of the patched Update.
            Plugin.Log.LogError($"Ability menu scroll failed: {e}");
        }
    }
}
