global using BoplFixedMath;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoplGooSwap.Tests;

/// <summary>
/// The one shared world: the host example's start (assets, the plug-in loaded from its .dll, the
/// scene and its arena) once, then a freshly loaded arena for each test.
/// </summary>
public abstract class World
{
    protected static readonly List<string> AllLog = new();
    private readonly int _logStart;

    static World()
    {
        Debug.Logged += AllLog.Add;
        Program.Start();
    }

    protected World()
    {
        Mouse.current = null;
        SceneManager.LoadScene("Arena");
        GameWorld.BuildArena();
        Frames(5);
        _logStart = AllLog.Count;
    }

    /// <summary>What was logged since the test began.</summary>
    protected IEnumerable<string> Log => AllLog.Skip(_logStart);

    protected static NamedSpriteList Abilities => GameWorld.CreateAssets();
    protected static SlimeController P(int id) => PlayerHandler.Get().GetPlayer(id).slimeController;
    protected static FixTransform T(Component c) => c.GetComponent<FixTransform>();
    protected static Fix F(double d) => (Fix)d;
    protected static Vec2 V(double x, double y) => new((Fix)x, (Fix)y);
    protected static double D(Fix f) => (double)f;
    protected static void Frames(int n) => Program.RunFrames(n);
    protected static StickyRoundedRectangle Platform(string name) =>
        Resources.FindObjectsOfTypeAll<StickyRoundedRectangle>().Single(p => p.gameObject.activeInHierarchy && p.name == name);

    /// <summary>The player picks the named ability and casts it, aiming as given.</summary>
    protected static void Cast(int id, string ability, double aimX = 1, double aimY = 1)
    {
        SlimeController p = P(id);
        p.aim = V(aimX, aimY);
        p.Cast(p.GiveAbility(Abilities.sprites[Abilities.IndexOf(ability)].associatedGameObject));
    }

    protected static GameObject[] Active(string name) =>
        Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.activeInHierarchy && g.name == name).ToArray();

    protected static T[] Live<T>() where T : Component =>
        Resources.FindObjectsOfTypeAll<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();

    /// <summary>A plain object with a FixTransform and the given components, on the given layer.</summary>
    protected static GameObject Make(string layer, Vec2 position, params System.Type[] components)
    {
        var go = new GameObject("Test" + layer) { layer = LayerMask.NameToLayer(layer) };
        go.SetActive(false);
        go.AddComponent<FixTransform>().position = position;
        foreach (System.Type type in components) go.AddComponent(type);
        go.SetActive(true);
        return go;
    }

    protected static void AssertNear(double expected, double actual, double within = 0.05) =>
        Assert.InRange(actual, expected - within, expected + within);
}
