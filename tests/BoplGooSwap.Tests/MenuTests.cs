/*
 * Checks how the ability selection grid lays out and scrolls when there are more rows than fit.
 * Grid builds an AbilityGrid over a list in a 400 by 400 panel, waking it only after the list,
 * column count and selection circle are set, then runs one frame. The tests read which rows have
 * active entries, the top row's y position and the selection circle, and check that the wheel
 * moves the view one row, pulls the selection into view in its column, and that moving the
 * selection below the view scrolls it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BoplGooSwap.Tests;

public class MenuTests : World
{
    /// <summary>A grid woken over the list in a panel that fits three rows of 80-unit icons.</summary>
    private static AbilityGrid Grid(NamedSpriteList list, int columns)
    {
        var go = new GameObject("Grid");
        go.SetActive(false);
        go.AddComponent<RectTransform>().rect = new Rect(0, 0, 400, 400);
        AbilityGrid grid = go.AddComponent<AbilityGrid>();
        grid.abilityIcons = list;
        grid.columns = columns;
        grid.selectionCircle = new GameObject("Circle").AddComponent<RectTransform>();
        go.SetActive(true);
        // One frame lets the grid lay out its entries before the test reads them.
        Frames(1);
        return grid;
    }

    /// <summary>
    /// Includes inactive entries, so an entry's index is its place in the list even when its row is
    /// hidden.
    /// </summary>
    private static AbilityGridEntry[] Entries(AbilityGrid grid) => grid.GetComponentsInChildren<AbilityGridEntry>(true);

    /// <summary>
    /// A row is the index divided by columns; with 2 columns, entries 4 and 5 are row 2. Only rows
    /// with an active entry are returned.
    /// </summary>
    private static int[] VisibleRows(AbilityGrid grid, int columns) =>
        Entries(grid).Select((e, i) => (e, i)).Where(x => x.e.gameObject.activeSelf).Select(x => x.i / columns).Distinct().ToArray();

    private static void Wheel(float y)
    {
        // A fresh Mouse is made current with this scroll value, then reset to zero after one frame
        // so the view moves just once.
        Mouse.current = new Mouse();
        Mouse.current.scroll.value = new Vector2(0, y);
        Frames(1);
        Mouse.current.scroll.value = new Vector2(0, 0);
    }

    [Fact]
    public void ATallGridShowsTheRowsThatFitAndTheWheelScrollsOneRow()
    {
        AbilityGrid grid = Grid(Abilities, 2);
        Assert.Equal(new[] { 0, 1, 2 }, VisibleRows(grid, 2));
        // 200 is half the 400 panel height; the top visible row sits 122 below it, at y 78.
        AssertNear(200 - 122, Entries(grid)[0].rectTrans.anchoredPosition.y);
        Assert.Equal(Entries(grid)[0].rectTrans.anchoredPosition, grid.selectionCircle.anchoredPosition);
        // A negative value scrolls down: 8 abilities in 2 columns make rows 0 to 3, and the view
        // moves from rows 0-2 to 1-3, with entry 2 now at the top position.
        Wheel(-1);
        Assert.Equal(new[] { 1, 2, 3 }, VisibleRows(grid, 2));
        AssertNear(200 - 122, Entries(grid)[2].rectTrans.anchoredPosition.y);
        Wheel(1);
        Assert.Equal(new[] { 0, 1, 2 }, VisibleRows(grid, 2));
    }

    [Fact]
    public void TheWheelPullsTheSelectionIntoViewKeepingItsColumn()
    {
        var list = ScriptableObject.CreateInstance<NamedSpriteList>();
        // 4 stock + 3 repeats = 7, and waking the grid appends the 4 added abilities, so there are
        // 11 entries in 3 columns, rows 0 to 3.
        list.sprites.AddRange(Abilities.sprites.Take(4).Concat(Abilities.sprites.Take(3)));
        AbilityGrid grid = Grid(list, 3);
        Assert.Equal(11, Entries(grid).Length);
        // Entry 2 is in row 0; scrolling down hides row 0, so the selection moves one row down in
        // its column: 2 + 3 = 5.
        grid.SelectedIcon = 2;
        Wheel(-1);
        Assert.Equal(5, grid.SelectedIcon);
        // Entry 10 is in row 3, so the view follows to rows 1-3; scrolling up then hides row 3 and
        // the selection moves up a row: 10 - 3 = 7.
        grid.SelectedIcon = 10;
        Frames(1);
        Assert.Equal(new[] { 1, 2, 3 }, VisibleRows(grid, 3));
        Wheel(1);
        Assert.Equal(7, grid.SelectedIcon);
        Assert.Equal(new[] { 0, 1, 2 }, VisibleRows(grid, 3));
    }

    [Fact]
    public void TheViewFollowsASelectionMovedBelowIt()
    {
        AbilityGrid grid = Grid(Abilities, 2);
        for (int i = 0; i < 3; i++)
        {
            // Three frames with inputY at 1 take the selection from 0 through 2 and 4 to 6, into
            // row 3.
            grid.inputY = 1;
            Frames(1);
        }
        Assert.Equal(6, grid.SelectedIcon);
        Assert.Equal(new[] { 1, 2, 3 }, VisibleRows(grid, 2));
        Assert.Equal(Entries(grid)[6].rectTrans.anchoredPosition, grid.selectionCircle.anchoredPosition);
    }

    [Fact]
    public void AGridThatFitsShowsEveryRowFromTheFirst()
    {
        AbilityGrid grid = Grid(Abilities, 4);
        Assert.Equal(new[] { 0, 1 }, VisibleRows(grid, 4));
        // With 4 columns the 8 entries fill only two rows, so entry 4 starts row 1, one 80-unit
        // row below 78, at y -2.
        AssertNear(200 - 122 - 80, Entries(grid)[4].rectTrans.anchoredPosition.y);
    }
}
