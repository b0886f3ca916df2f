/*
 * Checks that the plugin loads and hooks into the game: its setting is bound, every Harmony patch
 * applies, and four abilities are appended after the four stock ones in the shared ability list.
 * Other tests wake menu screens or a player over a freshly built list, load scenes to see
 * per-match goo, wall and mirror state cleared while lists stay at eight entries, and run a
 * separate host with a config file to turn the dump log off. Results are read from the Log and
 * AllLog lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BoplGooSwap.Tests;

public class LoadingTests : World
{
    /// <summary>
    /// The order matters: the tests compare these names in sequence from index 4, right after the
    /// stock Teleport, Grenade, Spike and Duplicator.
    /// </summary>
    private static readonly string[] Added = { "Grapple Goo", "Wall", "Swap Shot", "Mirror" };

    [Fact]
    public void PluginAwakeBindsTheSettingAppliesEveryPatchAndRegisters()
    {
        // Compare the last test, where a config file sets this setting to false.
        Assert.True(Plugin.DumpAbilityList.Value);
        Assert.DoesNotContain(AllLog, l => l.Contains("Failed to apply patch"));
        // The 14 patch classes patch 13 methods (Detonate twice, Move and MachoMove, CastSpike with a Prefix and a Postfix).
        int patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("com.belranor.boplgooswap"));
        Assert.Equal(13, patched);
        // Skip(4) leaves only the added entries, so this also proves they follow the stock four.
        Assert.Equal(Added, Abilities.sprites.Skip(4).Select(s => s.name));
        Assert.Contains(AllLog, l => l.Contains("Plugin com.belranor.boplgooswap v0.4.1 is loaded!"));
    }

    [Fact]
    public void TheFourAbilitiesAreAddedOnceWithIconPrefabAndOffensiveFlag()
    {
        var names = Abilities.sprites.Select(s => s.name).ToList();
        Assert.Equal(new[] { "Teleport", "Grenade", "Spike", "Duplicator" }.Concat(Added), names);
        foreach (NamedSprite s in Abilities.sprites.Skip(4))
        {
            Assert.NotNull(s.sprite);
            Assert.NotNull(s.associatedGameObject);
            Assert.Equal(s.name == "Swap Shot", s.isOffensiveAbility);
        }
        // The dump reports 4 entries although the list now holds 8, so it is written before the
        // additions; Assert.Single then proves it is written only once.
        Assert.Contains(AllLog, l => l.Contains("Ability list 'AbilityIcons' has 4 entries"));
        Assert.Single(AllLog, l => l.Contains("Ability list 'AbilityIcons'"));
        // Loading another scene must not add the four again: the count stays at 4 + 4 = 8.
        SceneManager.LoadScene("Again");
        Assert.Equal(8, Abilities.sprites.Count);
    }

    /// <summary>
    /// Builds a fresh list holding only the four stock entries, named so that its dump line can be
    /// told apart from the shared list's.
    /// </summary>
    private static NamedSpriteList NewStockList()
    {
        var list = ScriptableObject.CreateInstance<NamedSpriteList>();
        list.name = "LateList";
        list.sprites.AddRange(Abilities.sprites.Take(4));
        return list;
    }

    [Theory]
    [InlineData(typeof(AbilityGrid))]
    [InlineData(typeof(SelectAbility))]
    [InlineData(typeof(MidGameAbilitySelect))]
    [InlineData(typeof(SlimeController))]
    public void ALateListGetsTheAbilitiesWhenAScreenOrPlayerWakes(Type waker)
    {
        NamedSpriteList list = NewStockList();
        var go = new GameObject("Waker");
        // Unity runs Awake only when the object becomes active, so the object stays inactive until
        // the AbilityGrid has its list; otherwise the grid would wake with no list.
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        Component c = go.AddComponent(waker);
        if (c is AbilityGrid grid) grid.abilityIcons = list;
        go.SetActive(true);
        // For the three wakers other than AbilityGrid the list is never handed over, yet it still
        // gains the four entries.
        Assert.Equal(Added, list.sprites.Skip(4).Select(s => s.name));
        Assert.Single(Log, l => l.Contains("Ability list 'LateList' has 4 entries"));
    }

    [Fact]
    public void ASceneLoadClearsGooMirrorsAndWallsAndRegistersAgain()
    {
        // Puts each kind of match state in place: a wall and a mirror field for player 1 and a goo
        // patch on the Ground platform.
        Cast(1, "Wall");
        Cast(1, "Mirror");
        GooManager.AddPatch(1, Platform("Ground"), V(-3, 1), F(1), Color.white);
        // Created before the load, so the check below shows the load registers the abilities again
        // into an existing list: 4 stock + 4 added = 8.
        NamedSpriteList list = NewStockList();
        Assert.NotEmpty(MirrorManager.Fields);
        SceneManager.LoadScene("Next");
        Assert.Empty(MirrorManager.Fields);
        // Patches and Walls are private static collections, so they are counted through
        // StaticCount.
        Assert.Equal(0, StaticCount(typeof(GooManager), "Patches"));
        Assert.Equal(0, StaticCount(typeof(WallManager), "Walls"));
        Assert.Equal(8, list.sprites.Count);
    }

    /// <summary>
    /// Reads a private static field by reflection and takes Count through ICollection; a wrong
    /// field name makes GetField return null and the test throw.
    /// </summary>
    private static int StaticCount(Type type, string field) =>
        ((System.Collections.ICollection)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;

    [Fact]
    public void TheDumpIsOffWhenTheConfigFileSaysSo()
    {
        // Runs example.dll under dotnet in a new temp directory whose BepInEx/config file sets
        // DumpAbilityList to false.
        string dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "com.belranor.boplgooswap.cfg"), "[Debug]\nDumpAbilityList = false\n");
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll"))
            { WorkingDirectory = dir, RedirectStandardOutput = true };
        using Process host = Process.Start(start);
        // Reading all output before WaitForExit keeps the child from blocking on a full output
        // pipe.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // The plugin still loads and adds its abilities; only the Ability list dump lines are
        // gone.
        Assert.Contains("is loaded!", output);
        Assert.Contains("Added 'Mirror'", output);
        Assert.DoesNotContain("Ability list", output);
    }
}
