// Stand-in for the game's ability selection screen: only what the plug-in, the host and the tests
// call. The grid of ability icons and the selection it moves with the input.
using System.Runtime.CompilerServices;
using UnityEngine;

public class AbilityGridEntry : MonoBehaviour
{
    public RectTransform rectTrans;
}

public class AbilityGrid : MonoBehaviour
{
    public NamedSpriteList abilityIcons;
    public int columns = 4;
    public int SelectedIcon;
    public RectTransform selectionCircle;
    /// <summary>This frame's input: columns right (+) or left (-), rows down (+) or up (-).</summary>
    public int inputX, inputY;
    private AbilityGridEntry[] grid;
    private RectTransform recTrans;
    private float entrySize = 80f;
    private int rows;
    private int y;

    /// <summary>One entry per ability in the list, in rows of columns.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        recTrans = GetComponent<RectTransform>();
        int count = abilityIcons.sprites.Count;
        grid = new AbilityGridEntry[count];
        rows = (count + columns - 1) / columns;
        for (int i = 0; i < count; i++)
        {
            var go = new GameObject(abilityIcons.sprites[i].name);
            go.transform.SetParent(transform);
            AbilityGridEntry entry = go.AddComponent<AbilityGridEntry>();
            entry.rectTrans = go.AddComponent<RectTransform>();
            entry.rectTrans.anchoredPosition = new Vector2(i % columns * entrySize, -(i / columns) * entrySize);
            grid[i] = entry;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        int x = Mathf.Clamp(SelectedIcon % columns + inputX, 0, columns - 1);
        y = Mathf.Clamp(SelectedIcon / columns + inputY, 0, rows - 1);
        SelectedIcon = Mathf.Min(y * columns + x, grid.Length - 1);
        inputX = inputY = 0;
    }
}

public class SelectAbility : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class MidGameAbilitySelect : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}
