// Stand-in for the game's abilities and their projectiles: only what the plug-in, the host and the
// tests call. The ability lists, the instant and the action abilities, the throw, grenades, mines,
// fireballs, the spike and the duplicator's boulder.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;
using UnityEngine.Events;

public struct NamedSprite
{
    public string name;
    public Sprite sprite;
    public GameObject associatedGameObject;
    public bool isOffensiveAbility;

    public NamedSprite(string name, Sprite sprite, GameObject associatedGameObject, bool isOffensiveAbility)
    {
        this.name = name;
        this.sprite = sprite;
        this.associatedGameObject = associatedGameObject;
        this.isOffensiveAbility = isOffensiveAbility;
    }
}

public class NamedSpriteList : ScriptableObject
{
    public List<NamedSprite> sprites = new();
    public int IndexOf(string name) => sprites.FindIndex(s => s.name == name);
}

public abstract class AbilityMonoBehaviour : MonoBehaviour
{
    public PlayerInfo playerInfo;
    internal abstract void Cast();
}

/// <summary>An ability whose cast invokes funcOnEnter and starts its cooldown.</summary>
public class InstantAbility : AbilityMonoBehaviour
{
    public UnityEvent funcOnEnter = new();
    public GameObject EffectOnEnter;
    public string AudioOnCast = "teleport";
    public bool isHookshot, isInvisibilty, cooldownStoppedDuringTimeStop = true, OnlyCastableOnGround, ignoreNextCooldown;
    private Fix cooldown = Fix.One;
    public Fix cooldownTimeLeft;

    public void SetCoolDown(Fix seconds) => cooldown = seconds;

    internal override void Cast()
    {
        if (!string.IsNullOrEmpty(AudioOnCast)) AudioManager.Get().Play(AudioOnCast);
        funcOnEnter?.Invoke();
        if (!ignoreNextCooldown) cooldownTimeLeft = cooldown;
    }
}

/// <summary>An ability that runs its action component: a throw or a spike.</summary>
public class Ability : AbilityMonoBehaviour
{
    public Fix Cooldown = Fix.One;

    public PlayerInfo GetPlayerInfo() => playerInfo;

    internal override void Cast()
    {
        GetComponent<ThrowItem2>()?.Throw(playerInfo);
        GetComponent<Spike>()?.CastSpike();
    }
}

public class Teleport : MonoBehaviour { }

public class Item : MonoBehaviour
{
    public int OwnerId;
}

/// <summary>Throws a copy of ItemPrefab from the player along its aim.</summary>
public class ThrowItem2 : MonoBehaviour
{
    public BoplBody ItemPrefab;
    public bool isExplosiveGrenade = true;
    public Fix throwSpeed = (Fix)14L;

    internal void Throw(PlayerInfo thrower)
    {
        SlimeController player = thrower.slimeController;
        Vec2 aim = Vec2.NormalizedSafe(player.aim);
        Vec2 from = player.GetComponent<FixTransform>().position + aim;
        GameObject item = FixTransform.InstantiateFixed(ItemPrefab.gameObject, from);
        item.GetComponent<BoplBody>().velocity = aim * throwSpeed;
        item.GetComponent<Item>().OwnerId = thrower.playerId;
    }
}

public class Grenade : MonoUpdatable
{
    public bool timedExplosion = true;
    public Fix detonationTime = (Fix)2L;
    [NonSerialized] private Fix _elapsed;

    private void Awake() => Updater.RegisterUpdatable(this);

    public override void UpdateSim(Fix simDeltaTime)
    {
        if (!timedExplosion) return;
        _elapsed += simDeltaTime;
        if (_elapsed >= detonationTime) GetComponent<GrenadeExplode>().Detonate();
    }
}

public class GrenadeExplode : MonoBehaviour
{
    /// <summary>Explodes: the explosion's sound, and the grenade is gone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Detonate()
    {
        AudioManager.Get().Play("explosion");
        Updater.DestroyFix(gameObject);
    }

    /// <summary>A plain grenade detonates on its first hit; a timed one bounces off walls.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCollide(CollisionInformation collision)
    {
        Grenade grenade = GetComponent<Grenade>();
        if (grenade == null || !grenade.timedExplosion || collision.colliderPP.monobehaviourCollider == null)
        {
            Detonate();
            return;
        }
        BoplBody body = GetComponent<BoplBody>();
        var shape = (PhysicsShape)collision.colliderPP.monobehaviourCollider;
        (double nx, double ny) = shape.Normal((double)body.position.x, (double)body.position.y);
        var normal = new Vec2((Fix)nx, (Fix)ny);
        Fix into = Vec2.Dot(body.velocity, normal);
        if (into < Fix.Zero) body.velocity = (body.velocity - normal * (into * (Fix)2L)) * (Fix)0.5;
    }
}

public class Mine : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Detonate()
    {
        AudioManager.Get().Play("explosion");
        Updater.DestroyFix(gameObject);
    }
}

/// <summary>Moves by its own velocity, set once at launch.</summary>
public class Fireball : MonoUpdatable
{
    private Vec2 velocity;
    private Vec2 direction;

    private void Awake() => Updater.RegisterUpdatable(this);

    public void Launch(Vec2 launchVelocity)
    {
        velocity = launchVelocity;
        direction = Vec2.NormalizedSafe(launchVelocity);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        FixTransform t = GetComponent<FixTransform>();
        t.position = t.position + velocity * simDeltaTime;
    }
}

public class BlackHole : MonoBehaviour { }

public class Spike : MonoBehaviour
{
    private PlayerBody body;
    private PlayerPhysics playerPhysics;
    private PlayerInfo playerInfo;
    private Fix castForce = (Fix)10L;
    private float trauma = 0.4f;

    internal void SetOwner(PlayerBody owner, PlayerPhysics physics, PlayerInfo info) => (body, playerPhysics, playerInfo) = (owner, physics, info);

    /// <summary>The stock spike: its sound.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void CastSpike() => AudioManager.Get().Play("spike");
}

public class Boulder : MonoBehaviour { }

public class ShootDuplicator : MonoBehaviour
{
    public Boulder boulderPrefab;
}
