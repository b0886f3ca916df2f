using System;
using System.Collections.Generic;
using System.Text;
using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap;

/// <summary>
/// Adds the mod's abilities to the game's ability lists so they can be picked like the built-in ones.
///
/// Each ability is a prefab (a GameObject with the ability's components on it) listed in a NamedSpriteList,
/// so each one here is built by cloning a stock ability: the Grenade for the goo throw, the Spike for the wall,
/// and the Teleport for the others, where the stock behaviour is replaced by the mod's caster component.
/// </summary>
internal static class AbilityRegistry
{
    /// <summary>
    /// Icon and Prefab are filled by BuildPrefabs. A non-null Prefab marks the definition as built.
    /// </summary>
    private sealed class AbilityDef
    {
        public string Name;
        public Base From;
        public Type CasterType;                 // added to Teleport clones only
        public Fix Cooldown;
        public bool Offensive;
        public Func<Sprite, Sprite> MakeIcon;   // builds the sprite shown in the ability list
        public GameObject Prefab;               // the finished ability, cloned from a stock one
        public Sprite Icon;
    }

    // The abilities we add, in the order they appear after the built-ins.
    private static readonly List<AbilityDef> Defs = new()
    {
        new AbilityDef { Name = "Grapple Goo", From = Base.Grenade, CasterType = null, Cooldown = Fix.Zero,
            Offensive = false, MakeIcon = IconFactory.MakeGooIcon },

        new AbilityDef { Name = "Wall", From = Base.Spike, CasterType = null, Cooldown = Tuning.WallCooldown,
            Offensive = false, MakeIcon = IconFactory.MakeWallIcon },

        new AbilityDef { Name = "Swap Shot", From = Base.Teleport, CasterType = typeof(SwapShotCaster), Cooldown = Tuning.SwapCooldown,
            Offensive = true, MakeIcon = IconFactory.MakeSwapIcon },

        new AbilityDef { Name = "Mirror", From = Base.Teleport, CasterType = typeof(MirrorCaster), Cooldown = Tuning.MirrorCooldown,
            Offensive = false, MakeIcon = IconFactory.MakeMirrorIcon },
    };

    /// <summary>
    /// Which stock ability a definition is cloned from. Anything but Grenade or Spike is built from
    /// the Teleport.
    /// </summary>
    private enum Base { Teleport, Grenade, Spike }

    /// <summary>Instance ids of the ability lists already logged.</summary>
    private static readonly HashSet<int> _dumpedLists = new();

    /// <summary>
    /// Parent of every built prefab, created on first build.
    /// </summary>
    private static GameObject _holder;
    /// <summary>
    /// Set once every definition is built. After that each call only adds missing list entries.
    /// </summary>
    private static bool _built;
    private static Material _spriteMaterial;

    /// <summary>
    /// A shared material on the "Sprites/Default" shader for the mod's sprites, or the given fallback when
    /// the shader can't be found.
    /// </summary>
    private static Material SpriteMaterial(Material fallback)
    {
        try
        {
            // Created once and cached. HideAndDontSave keeps it alive across scene loads and out
            // of the hierarchy.
            if (_spriteMaterial == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                if (shader != null)
                {
                    _spriteMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
                }
            }
        }
        catch (Exception)
        {
            // Fall through to the caller's own material.
        }

        // Unity's overloaded null check, so a destroyed material also falls back.
        return _spriteMaterial != null ? _spriteMaterial : fallback;
    }

    /// <summary>
    /// Builds the mod's prefabs once the stock abilities they are cloned from are loaded, then adds the mod's
    /// abilities to every ability list that doesn't have them yet. Returns quietly while the lists aren't loaded.
    /// </summary>
    public static void EnsureRegistered()
    {
        try
        {
            // FindObjectsOfTypeAll also returns loaded assets, not only scene objects, so the
            // lists are found from any scene.
            NamedSpriteList[] lists = Resources.FindObjectsOfTypeAll<NamedSpriteList>();
            if (lists == null || lists.Length == 0)
                return;

            // Find the game's own abilities to clone from.
            GameObject basePrefab = null;
            GameObject grenadePrefab = null;
            GameObject spikePrefab = null;
            Sprite refSprite = null;
            Sprite grenadeRef = null;
            Sprite spikeRef = null;
            GameObject duplicatorPrefab = null;

            // For each stock ability, the first match across all lists is used.
            foreach (NamedSpriteList list in lists)
            {
                if (!LooksLikeAbilityList(list))
                    continue;

                DumpOnce(list);

                for (int i = 0; i < list.sprites.Count; i++)
                {
                    GameObject prefab = list.sprites[i].associatedGameObject;
                    if (prefab == null)
                        continue;

                    // The Teleport must also carry an InstantAbility, because BuildPrefab keeps
                    // and reconfigures that component.
                    if (basePrefab == null && prefab.GetComponent<Teleport>() != null && prefab.GetComponent<InstantAbility>() != null)
                    {
                        basePrefab = prefab;
                        refSprite = list.sprites[i].sprite;
                    }

                    if (grenadePrefab == null && IsRealGrenade(prefab))
                    {
                        grenadePrefab = prefab;
                        grenadeRef = list.sprites[i].sprite;
                    }

                    // The Duplicator is only a donor of the boulder platform for the wall.
                    if (duplicatorPrefab == null && prefab.GetComponent<ShootDuplicator>() != null)
                        duplicatorPrefab = prefab;

                    if (spikePrefab == null && prefab.GetComponent<Spike>() != null && prefab.GetComponent<Ability>() != null)
                    {
                        spikePrefab = prefab;
                        spikeRef = list.sprites[i].sprite;
                    }
                }
            }

            // All four stock abilities must be found before anything is built. Otherwise the
            // method returns and the next call retries.
            if (!_built)
            {
                if (basePrefab == null || grenadePrefab == null || spikePrefab == null || duplicatorPrefab == null)
                    return;   // not loaded yet, try again next time

                BuildPrefabs(basePrefab, refSprite, grenadePrefab, grenadeRef, spikePrefab, spikeRef, duplicatorPrefab);
            }

            if (!_built)
                return;

            // Add the entries a list doesn't have yet.
            foreach (NamedSpriteList list in lists)
            {
                if (!LooksLikeAbilityList(list))
                    continue;

                foreach (AbilityDef def in Defs)
                {
                    // Matched by name, so repeated calls never add a second entry, and a list
                    // already holding that name is left alone.
                    if (list.IndexOf(def.Name) >= 0)
                        continue;

                    // Appended after the existing entries in the order of Defs.
                    list.sprites.Add(new NamedSprite(def.Name, def.Icon, def.Prefab, def.Offensive));
                    Plugin.Log.LogInfo($"Added '{def.Name}' to ability list '{list.name}' (now {list.sprites.Count} entries).");
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"AbilityRegistry.EnsureRegistered failed: {e}");
        }
    }

    /// <summary>
    /// True for a list with at least four entries of which at least one points at a prefab carrying an
    /// <see cref="AbilityMonoBehaviour"/>.
    /// </summary>
    private static bool LooksLikeAbilityList(NamedSpriteList list)
    {
        // Lists with fewer than four entries are never treated as ability lists.
        if (list == null || list.sprites == null || list.sprites.Count < 4)
            return false;

        for (int i = 0; i < list.sprites.Count; i++)
        {
            GameObject prefab = list.sprites[i].associatedGameObject;
            if (prefab != null && prefab.GetComponent<AbilityMonoBehaviour>() != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True for the Grenade ability: a <see cref="ThrowItem2"/> ability whose thrown item explodes
    /// (carries a <see cref="GrenadeExplode"/>).
    /// </summary>
    private static bool IsRealGrenade(GameObject prefab)
    {
        ThrowItem2 throwItem = prefab.GetComponent<ThrowItem2>();
        return throwItem != null
            && prefab.GetComponent<Ability>() != null
            && throwItem.ItemPrefab != null
            && throwItem.ItemPrefab.GetComponent<GrenadeExplode>() != null;
    }

    /// <summary>
    /// Builds the icon and prefab of every ability not built yet, each from the stock ability it is based on.
    /// The prefabs live under an inactive holder object that survives scene loads.
    /// </summary>
    private static void BuildPrefabs(GameObject basePrefab, Sprite refSprite, GameObject grenadePrefab, Sprite grenadeRef, GameObject spikePrefab, Sprite spikeRef, GameObject duplicatorPrefab)
    {
        // The holder is inactive, so the clones under it don't run as live objects. Copies
        // instantiated from them elsewhere start active as usual.
        if (_holder == null)
        {
            _holder = new GameObject("BoplGooSwap.PrefabHolder");
            _holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_holder);
            _holder.hideFlags = HideFlags.HideAndDontSave;
        }

        foreach (AbilityDef def in Defs)
        {
            // If a build throws partway, _built stays false and the next call builds only the
            // definitions still missing a prefab.
            if (def.Prefab != null)
                continue;

            if (def.From == Base.Grenade)
            {
                def.Icon = def.MakeIcon(grenadeRef);
                def.Prefab = BuildGrenadeThrowPrefab(def, grenadePrefab);
            }
            else if (def.From == Base.Spike)
            {
                def.Icon = def.MakeIcon(spikeRef);
                def.Prefab = BuildSpikeWallPrefab(def, spikePrefab, duplicatorPrefab);
            }
            else
            {
                def.Icon = def.MakeIcon(refSprite);
                def.Prefab = BuildPrefab(def, basePrefab);
            }
        }

        _built = true;
        Plugin.Log.LogInfo("Built ability prefabs from the Teleport, Grenade and Spike abilities.");
    }

    /// <summary>Clones the Teleport ability, keeping its instant cast and replacing its behaviour with the ability's caster component.</summary>
    private static GameObject BuildPrefab(AbilityDef def, GameObject basePrefab)
    {
        GameObject clone = UnityEngine.Object.Instantiate(basePrefab, _holder.transform);
        clone.name = def.Name;

        // Null entries are components whose script is missing.
        foreach (MonoBehaviour mb in clone.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            if (mb is FixTransform) continue;   // the clone's physics position, kept
            if (mb is InstantAbility) continue; // the instant cast, kept

            // Everything else is the stock ability's own behaviour.
            try { UnityEngine.Object.DestroyImmediate(mb); }
            catch (Exception e) { Plugin.Log.LogWarning($"Could not remove {mb.GetType().Name} from '{def.Name}' clone: {e.Message}"); }
        }

        // Never null here, since the Teleport prefab was only picked if it had an InstantAbility.
        InstantAbility instant = clone.GetComponent<InstantAbility>();
        // Drop the stock teleport action, its cast effect and its cast sound.
        instant.funcOnEnter = new UnityEngine.Events.UnityEvent();
        instant.EffectOnEnter = null;
        instant.AudioOnCast = string.Empty;
        instant.isHookshot = false;
        instant.isInvisibilty = false;
        instant.cooldownStoppedDuringTimeStop = false;
        instant.OnlyCastableOnGround = false;
        instant.SetCoolDown(def.Cooldown);

        // Every Teleport-based definition needs a CasterType; this call can't take null.
        clone.AddComponent(def.CasterType);
        return clone;
    }

    /// <summary>
    /// Clones the Grenade ability, keeping its throw, and makes it throw the slimeball instead of the grenade.
    /// The held item is given the slimeball sprite and tinted with the thrower's colour.
    /// </summary>
    private static GameObject BuildGrenadeThrowPrefab(AbilityDef def, GameObject grenadeAbility)
    {
        GameObject clone = UnityEngine.Object.Instantiate(grenadeAbility, _holder.transform);
        clone.name = def.Name;

        ThrowItem2 throwItem = clone.GetComponent<ThrowItem2>();

        throwItem.isExplosiveGrenade = false;

        // The held item shown while aiming the throw.
        Transform dummy = clone.transform.childCount > 1 ? clone.transform.GetChild(1) : null;
        SpriteRenderer dummySprite = dummy != null ? dummy.GetComponentInChildren<SpriteRenderer>(true) : null;
        if (dummySprite != null)
        {
            dummySprite.sprite = IconFactory.MakeSlimeballHeld(dummySprite.sprite);
            dummySprite.sharedMaterial = SpriteMaterial(dummySprite.sharedMaterial);
        }

        // Only the clone's field is reassigned, so the stock Grenade keeps its own projectile.
        throwItem.ItemPrefab = BuildSlimeball(throwItem.ItemPrefab);

        clone.AddComponent<ThrowDummyTint>();
        return clone;
    }

    /// <summary>
    /// Clones the Spike ability, so its placement and cast are the game's, with the wall's cooldown and without
    /// the wind-up and camera shake. The wall platform itself is built from the Duplicator's boulder platform.
    /// </summary>
    private static GameObject BuildSpikeWallPrefab(AbilityDef def, GameObject spikeAbility, GameObject duplicatorAbility)
    {
        GameObject clone = UnityEngine.Object.Instantiate(spikeAbility, _holder.transform);
        clone.name = def.Name;

        Ability ability = clone.GetComponent<Ability>();
        ability.Cooldown = def.Cooldown;

        Spike spike = clone.GetComponent<Spike>();
        // Private fields are set by name. If one is missing or can't be set, a warning is logged
        // and building continues.
        SetPrivate(spike, "castForce", Fix.Zero);
        SetPrivate(spike, "trauma", 0.12f);

        clone.AddComponent<WallMarker>();

        // The Duplicator's boulder platform is what the wall is built from.
        ShootDuplicator duplicator = duplicatorAbility != null ? duplicatorAbility.GetComponent<ShootDuplicator>() : null;
        Boulder donor = duplicator != null ? duplicator.boulderPrefab : null;
        if (donor == null)
        {
            Plugin.Log.LogError("Wall: could not find the Duplicator's boulder platform to copy.");
            // The ability is still returned without a wall platform, and WallPrefab.Prefab keeps
            // its previous value.
            return clone;
        }

        // Written once per build, since BuildPrefabs skips definitions already built.
        WallPrefab.Prefab = BuildWallPlatform(donor);

        return clone;
    }

    /// <summary>
    /// The wall itself, built from the Duplicator's boulder platform: the Boulder component is removed, the
    /// rounded rectangle gets the wall's size and corner radius and no offset, the body gets no mass, gravity or
    /// start velocity, and a <see cref="WallVisual"/> is added.
    /// </summary>
    private static GameObject BuildWallPlatform(Boulder boulder)
    {
        GameObject go = UnityEngine.Object.Instantiate(boulder.gameObject, _holder.transform);
        go.name = "WallPlatform";

        Boulder clonedBoulder = go.GetComponent<Boulder>();
        if (clonedBoulder != null)
        {
            // Removed at once rather than at frame end, so the Boulder is gone before the clone is
            // used.
            UnityEngine.Object.DestroyImmediate(clonedBoulder);
        }

        DPhysicsRoundedRect rect = go.GetComponent<DPhysicsRoundedRect>();
        FixTransform transform = go.GetComponent<FixTransform>();
        Vec2 extents = rect.CalcExtents();
        // Logs the donor's values before they are overwritten.
        Plugin.Log.LogInfo($"Wall: the boulder platform had half-extents ({(float)extents.x}, {(float)extents.y}), radius {(float)rect.radius}, offset ({(float)transform.offset.x}, {(float)transform.offset.y}), scale {go.transform.localScale}.");

        rect.manuallyCallInit = true;
        rect.radius = Tuning.WallCorner;
        // The extents exclude the corner radius. With a half-width of 1 and a corner of 0.25, the
        // extents are 0.75 and the outer half-width stays 1.
        rect.SetExtents(new Vec2(Tuning.WallHalfWidth - Tuning.WallCorner, Tuning.WallHalfHeight - Tuning.WallCorner));
        transform.offset = Vec2.zero;

        BoplBody body = go.GetComponent<BoplBody>();
        // These fields are private, so they are set by reflection.
        SetPrivate(body, "mass", Fix.Zero);
        SetPrivate(body, "momentOfInertia", Fix.Zero);
        body.gravityScale = Fix.Zero;
        body.StartVelocity = Vec2.zero;
        body.StartAngularVelocity = Fix.Zero;

        go.AddComponent<WallVisual>();
        return go;
    }

    // --- reflection helpers ---

    private static void SetPrivate(object target, string field, object value)
    {
        try
        {
            System.Reflection.FieldInfo f = HarmonyLib.AccessTools.Field(target.GetType(), field);
            if (f == null) { Plugin.Log.LogWarning($"Wall: field '{field}' not found on {target.GetType().Name}."); return; }
            f.SetValue(target, value);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Wall: could not set '{field}': {e.Message}");
        }
    }

    private static T GetPrivate<T>(object target, string field) where T : class
    {
        try
        {
            System.Reflection.FieldInfo f = HarmonyLib.AccessTools.Field(target.GetType(), field);
            return f == null ? null : f.GetValue(target) as T;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// The slimeball, cloned from the grenade's projectile: its sprite is replaced, its children are switched
    /// off, it explodes on a timer after <see cref="Tuning.SlimeballLifetime"/>, and a <see cref="Slimeball"/>
    /// is added.
    /// </summary>
    private static BoplBody BuildSlimeball(BoplBody grenadeProjectile)
    {
        GameObject slime = UnityEngine.Object.Instantiate(grenadeProjectile.gameObject, _holder.transform);
        slime.name = "GooSlimeball";

        SpriteRenderer sr = slime.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sprite = IconFactory.MakeSlimeballThrown(sr.sprite);
            sr.sharedMaterial = SpriteMaterial(sr.sharedMaterial);
            // Left white so Slimeball.Update can set the thrower's colour.
            sr.color = Color.white;
        }

        // The child objects cloned from the grenade projectile stay off on the slimeball.
        for (int i = 0; i < slime.transform.childCount; i++)
            slime.transform.GetChild(i).gameObject.SetActive(false);

        Grenade grenade = slime.GetComponent<Grenade>();
        if (grenade != null)
        {
            grenade.timedExplosion = true;
            // Without a hit, the ball is removed by the grenade's own timer.
            grenade.detonationTime = Tuning.SlimeballLifetime;
        }

        slime.AddComponent<Slimeball>();
        // Returned as BoplBody because that is the type of ItemPrefab.
        return slime.GetComponent<BoplBody>();
    }

    /// <summary>Logs each ability list's entries and their prefabs' components once, when enabled in the config.</summary>
    private static void DumpOnce(NamedSpriteList list)
    {
        if (Plugin.DumpAbilityList == null || !Plugin.DumpAbilityList.Value)
            return;

        // Add returns false for an id already logged.
        if (!_dumpedLists.Add(list.GetInstanceID()))
            return;   // already logged this list

        try
        {
            StringBuilder sb = new();
            sb.AppendLine($"Ability list '{list.name}' has {list.sprites.Count} entries:");

            for (int i = 0; i < list.sprites.Count; i++)
            {
                NamedSprite ns = list.sprites[i];
                sb.Append("  [").Append(i).Append("] '").Append(ns.name).Append('\'')
                  .Append(ns.isOffensiveAbility ? " (offensive)" : "");

                GameObject prefab = ns.associatedGameObject;
                if (prefab == null)
                {
                    sb.AppendLine(" prefab: <none>");
                    continue;
                }

                sb.Append(" prefab: ").Append(prefab.name).Append(" components: ");
                Component[] comps = prefab.GetComponents<Component>();
                for (int c = 0; c < comps.Length; c++)
                {
                    // Missing scripts show up as null components and are skipped.
                    if (comps[c] == null) continue;
                    sb.Append(comps[c].GetType().Name);
                    if (c < comps.Length - 1) sb.Append(", ");
                }
                sb.AppendLine();
            }

            Plugin.Log.LogInfo(sb.ToString());
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Could not dump ability list: " + e.Message);
        }
    }
}
