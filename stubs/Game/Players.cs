// Stand-in for the game's players: only what the plug-in, the host and the tests call. A player
// walks its platform with Move while grounded, steers with MachoMove in the air, lands on sticky
// platforms, and casts the abilities it holds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;

public interface IPlayerIdHolder
{
    int GetPlayerId();
}

public class PlayerInfo
{
    public int playerId;
    public bool isFacingRight = true;
    public SlimeController slimeController;
}

public class Player
{
    public int Id;
    public SlimeController slimeController;
    /// <summary>The player's material, with its "_ShadowColor".</summary>
    public Material Color;

    public Vec2 Position => slimeController.GetComponent<FixTransform>().position;
    public Fix Scale => slimeController.GetComponent<DPhysicsCircle>().Scale;
    public bool IsAlive => slimeController != null && !slimeController.IsDestroyed;
}

public class PlayerHandler
{
    private static readonly PlayerHandler Instance = new();
    internal readonly List<Player> Players = new();

    public static PlayerHandler Get() => Instance;
    public Player GetPlayer(int id) => Players.Find(p => p.Id == id);
}

public class PlayerBody : MonoBehaviour
{
    public Vec2 selfImposedVelocity;
    public Vec2 externalVelocity;

    public Vec2 position { get => GetComponent<FixTransform>().position; set => GetComponent<FixTransform>().position = value; }
    public Vec2 right => GetComponent<FixTransform>().right;
}

public class PlayerPhysics : MonoBehaviour
{
    private static readonly Fix Gravity = (Fix)(-20L);
    public Fix Speed = (Fix)8L;
    private StickyRoundedRectangle _ground;

    public bool IsGrounded() => _ground != null;
    public StickyRoundedRectangle getAttachedGround() => _ground;
    public PlayerBody GetPlayerBody() => GetComponent<PlayerBody>();
    private Fix Radius => (Fix)GetComponent<DPhysicsCircle>().Radius;

    /// <summary>Walks along the ground by Speed: positive input to the right.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(Fix input, Fix simDeltaTime)
    {
        PlayerBody body = GetPlayerBody();
        Fix along = _ground.LocalPlayerPosFromPos(body.position, Fix.Zero) - input * Speed * simDeltaTime;
        body.position = _ground.PositionFromLocalPlayerPos(along, Radius);
    }

    /// <summary>Steers in the air by Speed: positive input to the right.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MachoMove(Fix input, Fix simDeltaTime)
    {
        PlayerBody body = GetPlayerBody();
        body.selfImposedVelocity = body.selfImposedVelocity + new Vec2(input * Speed * simDeltaTime, Fix.Zero);
    }

    /// <summary>Leaves the ground with the given velocity.</summary>
    public void Launch(Vec2 velocity)
    {
        _ground = null;
        GetPlayerBody().externalVelocity = velocity;
    }

    internal void Step(Fix input, Fix dt)
    {
        PlayerBody body = GetPlayerBody();
        if (_ground != null && (_ground.IsDestroyed || !_ground.gameObject.activeInHierarchy
            || Fix.Sqrt(Vec2.SqrMagnitude(_ground.GetClosestPoint(body.position) - body.position)) > Radius + (Fix)0.1))
            _ground = null;
        if (_ground != null)
        {
            Move(input, dt);
            return;
        }
        MachoMove(input, dt);
        body.externalVelocity = body.externalVelocity + new Vec2(Fix.Zero, Gravity * dt);
        Vec2 velocity = body.selfImposedVelocity + body.externalVelocity;
        body.position = body.position + velocity * dt;
        if (velocity.y > Fix.Zero) return;
        foreach (StickyRoundedRectangle platform in Resources.FindObjectsOfTypeAll<StickyRoundedRectangle>())
        {
            if (platform.IsDestroyed || !platform.gameObject.activeInHierarchy || platform.gameObject == gameObject) continue;
            Vec2 closest = platform.GetClosestPoint(body.position);
            if (Fix.Sqrt(Vec2.SqrMagnitude(closest - body.position)) > Radius) continue;
            _ground = platform;
            body.position = closest + platform.currentNormal(closest) * Radius;
            body.selfImposedVelocity = body.externalVelocity = Vec2.zero;
            return;
        }
    }
}

public class SlimeController : MonoUpdatable, IPlayerIdHolder
{
    public PlayerInfo playerInfo = new();
    /// <summary>The player's input: walking (-1 to 1) and the aim of a throw.</summary>
    public Fix moveInput;
    public Vec2 aim = new(Fix.One, Fix.One);
    public readonly List<GameObject> abilities = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => Updater.RegisterUpdatable(this);

    public int GetPlayerId() => playerInfo.playerId;

    public override void UpdateSim(Fix simDeltaTime) => GetComponent<PlayerPhysics>().Step(moveInput, simDeltaTime);

    /// <summary>Picks an ability: a copy of its prefab held by this player. Returns its slot.</summary>
    public int GiveAbility(GameObject prefab)
    {
        GameObject ability = Object.Instantiate(prefab, transform);
        foreach (AbilityMonoBehaviour a in ability.GetComponents<AbilityMonoBehaviour>()) a.playerInfo = playerInfo;
        Spike spike = ability.GetComponent<Spike>();
        if (spike != null) spike.SetOwner(GetComponent<PlayerBody>(), GetComponent<PlayerPhysics>(), playerInfo);
        ability.SetActive(false);
        abilities.Add(ability);
        return abilities.Count - 1;
    }

    /// <summary>Casts the ability in the slot: it is enabled, then runs its cast.</summary>
    public void Cast(int slot)
    {
        GameObject ability = abilities[slot];
        ability.SetActive(false);
        ability.SetActive(true);
        ability.GetComponent<AbilityMonoBehaviour>().Cast();
    }
}
