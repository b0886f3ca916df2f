// Stand-in for the game's simulation core: only what the plug-in and the game's stand-in call.
// The updater that runs every registered MonoUpdatable's fixed-step simulation, time stop, the
// scene's water line, layer constants and the sound player.
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public abstract class MonoUpdatable : MonoBehaviour
{
    [System.NonSerialized] internal bool fixDestroyed;

    public static Updater Updater => global::Updater.Instance;

    public bool IsDestroyed => this == null || fixDestroyed;
    public virtual void Init() { }
    public virtual void UpdateSim(Fix simDeltaTime) { }
    public virtual void OnDestroyUpdatable() { }
}

/// <summary>Runs Init, then UpdateSim every tick, on each registered MonoUpdatable.</summary>
public sealed class Updater
{
    internal static readonly Updater Instance = new();
    internal static readonly Fix SimDeltaTime = Fix.One / (Fix)60L;
    private readonly List<MonoUpdatable> _updatables = new();
    private HashSet<MonoUpdatable> _beforePrefab = new();

    static Updater() => Engine.Simulation += () => Instance.Tick(SimDeltaTime);

    public void BeginRegisterPrefab() => _beforePrefab = new HashSet<MonoUpdatable>(Resources.FindObjectsOfTypeAll<MonoUpdatable>());

    /// <summary>Registers every MonoUpdatable created since BeginRegisterPrefab.</summary>
    public void EndRegisterPrefab()
    {
        foreach (MonoUpdatable m in Resources.FindObjectsOfTypeAll<MonoUpdatable>())
            if (!_beforePrefab.Contains(m)) RegisterUpdatable(m);
    }

    public void RegisterUpdatable(MonoUpdatable updatable)
    {
        if (_updatables.Contains(updatable)) return;
        _updatables.Add(updatable);
        updatable.Init();
    }

    /// <summary>Calls OnDestroyUpdatable on the object's updatables and destroys it.</summary>
    public static void DestroyFix(GameObject go)
    {
        foreach (MonoUpdatable m in go.GetComponentsInChildren<MonoUpdatable>(true))
        {
            if (m.fixDestroyed) continue;
            m.fixDestroyed = true;
            m.OnDestroyUpdatable();
        }
        Object.Destroy(go);
    }

    internal void Tick(Fix dt)
    {
        _updatables.RemoveAll(m => m.IsDestroyed);
        foreach (MonoUpdatable m in _updatables.ToArray())
            if (!m.IsDestroyed && m.enabled && m.gameObject.activeInHierarchy) m.UpdateSim(dt);
        DetPhysics.Get().Step(dt);
    }
}

public static class GameTime
{
    public static bool timeStopped;
    public static bool IsTimeStopped() => timeStopped;
}

public static class SceneBounds
{
    public static Fix WaterHeight = (Fix)(-6L);
}

public static class Constants
{
    public static readonly int itemLayer = LayerMask.NameToLayer("item");
}

public class AudioManager
{
    private static readonly AudioManager Instance = new();
    public static AudioManager Get() => Instance;
    public void Play(string soundName) => Debug.Log("[Sound] " + soundName);
}
