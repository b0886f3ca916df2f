// Stand-in for the game's assets and arena, shared by the host example and the tests: the stock
// ability list with its prefabs, and a small arena (a ground platform, a ledge, the water line and
// two players).
using BoplFixedMath;
using UnityEngine;

public static class GameWorld
{
    private static NamedSpriteList _abilities;

    /// <summary>The stock ability list: Teleport, Grenade, Spike and Duplicator, kept across scenes.</summary>
    public static NamedSpriteList CreateAssets()
    {
        if (_abilities != null) return _abilities;
        _ = MonoUpdatable.Updater;
        var holder = new GameObject("StockAssets");
        holder.SetActive(false);
        Object.DontDestroyOnLoad(holder);

        GameObject teleport = Child(holder, "Teleport", typeof(InstantAbility), typeof(Teleport), typeof(FixTransform));

        GameObject grenade = Child(holder, "Grenade", typeof(FixTransform), typeof(DPhysicsCircle), typeof(BoplBody), typeof(Item),
            typeof(Grenade), typeof(GrenadeExplode), typeof(SpriteRenderer));
        grenade.layer = LayerMask.NameToLayer("Projectile");
        grenade.GetComponent<DPhysicsCircle>().radius = (Fix)0.3;
        grenade.GetComponent<SpriteRenderer>().sprite = MakeSprite(32);
        Child(grenade, "Fuse", typeof(SpriteRenderer));

        GameObject grenadeAbility = Child(holder, "Grenade", typeof(Ability), typeof(ThrowItem2));
        grenadeAbility.GetComponent<ThrowItem2>().ItemPrefab = grenade.GetComponent<BoplBody>();
        Child(grenadeAbility, "Hand");
        Child(Child(grenadeAbility, "HeldGrenade"), "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = MakeSprite(32);

        GameObject spike = Child(holder, "Spike", typeof(Ability), typeof(Spike));

        GameObject boulder = Platform(Child(holder, "Boulder", typeof(Boulder)), Vec2.zero, new Vec2(Fix.One, Fix.One), (Fix)0.5);
        GameObject duplicator = Child(holder, "Duplicator", typeof(Ability), typeof(ShootDuplicator));
        duplicator.GetComponent<ShootDuplicator>().boulderPrefab = boulder.GetComponent<Boulder>();

        _abilities = ScriptableObject.CreateInstance<NamedSpriteList>();
        _abilities.name = "AbilityIcons";
        _abilities.sprites.Add(new NamedSprite("Teleport", MakeSprite(100), teleport, false));
        _abilities.sprites.Add(new NamedSprite("Grenade", MakeSprite(100), grenadeAbility, true));
        _abilities.sprites.Add(new NamedSprite("Spike", MakeSprite(100), spike, true));
        _abilities.sprites.Add(new NamedSprite("Duplicator", MakeSprite(100), duplicator, false));
        return _abilities;
    }

    /// <summary>The arena of a freshly loaded scene: ground, ledge and two players facing each other.</summary>
    public static void BuildArena()
    {
        GameTime.timeStopped = false;
        DetPhysics.Get().ResetBeams();
        PlayerHandler.Get().Players.Clear();
        Platform(new GameObject("Ground"), Vec2.zero, new Vec2((Fix)11.5, (Fix)0.5), (Fix)0.5);
        Platform(new GameObject("Ledge"), new Vec2((Fix)7L, (Fix)5L), new Vec2((Fix)2.5, (Fix)0.25), (Fix)0.25);
        AddPlayer(1, new Vec2((Fix)(-3L), (Fix)1.5), true, new Color(0.8f, 0.2f, 0.2f));
        AddPlayer(2, new Vec2((Fix)3L, (Fix)1.5), false, new Color(0.2f, 0.3f, 0.9f));
    }

    private static void AddPlayer(int id, Vec2 position, bool facingRight, Color color)
    {
        var go = new GameObject("Player" + id) { layer = LayerMask.NameToLayer("Player") };
        go.SetActive(false);
        go.AddComponent<FixTransform>().position = position;
        go.AddComponent<DPhysicsCircle>();
        go.AddComponent<PlayerBody>();
        go.AddComponent<PlayerPhysics>().Launch(Vec2.zero);
        SlimeController controller = go.AddComponent<SlimeController>();
        controller.playerInfo = new PlayerInfo { playerId = id, isFacingRight = facingRight, slimeController = controller };
        var material = new Material(Shader.Find("Slime")) { name = "slime" + id };
        material.SetColor("_ShadowColor", color);
        PlayerHandler.Get().Players.Add(new Player { Id = id, slimeController = controller, Color = material });
        go.SetActive(true);
    }

    private static GameObject Platform(GameObject go, Vec2 position, Vec2 halfExtents, Fix radius)
    {
        go.layer = LayerMask.NameToLayer("wall");
        bool active = go.activeSelf;
        go.SetActive(false);
        go.AddComponent<FixTransform>().position = position;
        DPhysicsRoundedRect rect = go.AddComponent<DPhysicsRoundedRect>();
        rect.SetExtents(halfExtents);
        rect.radius = radius;
        go.AddComponent<BoplBody>().gravityScale = Fix.Zero;
        go.AddComponent<StickyRoundedRectangle>();
        go.AddComponent<SpriteRenderer>().sprite = MakeSprite(64);
        go.SetActive(active);
        return go;
    }

    private static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        foreach (System.Type type in components) go.AddComponent(type);
        return go;
    }

    private static Sprite MakeSprite(int size) =>
        Sprite.Create(new Texture2D(size, size, TextureFormat.RGBA32, false), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
}
