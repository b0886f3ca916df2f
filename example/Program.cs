// The host example: a stand-in for the game with BepInEx, doing the host's part and no more. It
// sets up the game's stand-in assets and arena, loads the built plug-in as BepInEx does, then lets
// player 1 pick and cast each ability named on the command line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>Loads the plug-in's .dll, and adds each class marked BepInPlugin to a kept GameObject.</summary>
    public static void LoadPlugins(string dllPath)
    {
        Assembly plugin = Assembly.LoadFrom(dllPath);
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        foreach (Type type in plugin.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            manager.AddComponent(type);
    }

    /// <summary>The game starting with the plug-in: assets, the plug-in, the scene and its arena.</summary>
    public static void Start()
    {
        GameWorld.CreateAssets();
        LoadPlugins(Path.Combine(AppContext.BaseDirectory, "BoplGooSwap.dll"));
        SceneManager.LoadScene("Arena");
        GameWorld.BuildArena();
        RunFrames(10);
    }

    public static void RunFrames(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.RunFrame();
    }

    /// <summary>Player 1 picks the named ability from the ability list and casts it.</summary>
    public static void Cast(string abilityName)
    {
        NamedSpriteList list = Resources.FindObjectsOfTypeAll<NamedSpriteList>().First(l => l.IndexOf(abilityName) >= 0);
        SlimeController player = PlayerHandler.Get().GetPlayer(1).slimeController;
        player.Cast(player.GiveAbility(list.sprites[list.IndexOf(abilityName)].associatedGameObject));
    }

    public static void Main(string[] args)
    {
        Start();
        foreach (string abilityName in args)
        {
            Console.WriteLine($"--- Player 1 casts {abilityName}");
            Cast(abilityName);
            RunFrames(120);
            Console.WriteLine($"--- Active objects after {abilityName}:");
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.activeInHierarchy))
                Console.WriteLine($"  {go.name} at {go.transform.position}");
        }
    }
}
