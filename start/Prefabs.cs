using System;
using UnityEngine;
using UnityEngine.Hosting;

/// <summary>
/// The prefabs the game loads with Resources.Load, built once and registered with the host: they
/// are assets (no messages, invisible to Find and physics); the game clones them.
/// </summary>
static partial class Scene
{
    public static void BuildPrefabs()
    {
        Runtime.RegisterPrefab("Prefabs/Box", BoxPrefab());
        Runtime.RegisterPrefab("Prefabs/EnemyShip", EnemyPrefab());
        Runtime.RegisterPrefab("Prefabs/Orb", OrbPrefab());
        Runtime.RegisterPrefab("Prefabs/Powerup", PowerupPrefab());
        Runtime.RegisterPrefab("Prefabs/Projectile", ProjectilePrefab("Projectile", ProjectileType.GUN, false));
        Runtime.RegisterPrefab("Prefabs/Missile", ProjectilePrefab("Missile", ProjectileType.MISSILE, true));
        Runtime.RegisterPrefab("Prefabs/Laser", ProjectilePrefab("Laser", ProjectileType.LASER, false));
    }

    /// <summary>
    /// The obstacle box PoolManager pools 100 of. No track generator places them, so the prefab sits
    /// far below the track and the pooled clones stay out of the way.
    /// </summary>
    static GameObject BoxPrefab()
    {
        return Box(null, "Box", Obstacle, new Vector3(0f, -1000f, -1000f), new Vector3(20f, 20f, 20f), false);
    }

    /// <summary>Enemy + Rigidbody + BoxCollider; Explosion, Hit, MissilieHit; child 0 mesh with Tail Glow/Flare and Shine.</summary>
    static GameObject EnemyPrefab()
    {
        // As tall as the ship's hover swing, so shots fired from the ship's height reach it.
        GameObject go = Box(null, "EnemyShip", Enemy, Vector3.zero, new Vector3(8f, 6f, 10f), false);
        Body(go, false);

        GameObject mesh = Child(go.transform, "EnemyMesh", Enemy);
        GameObject glow = Child(mesh.transform, "Tail Glow", Enemy);
        Add<ParticleSystemRenderer>(glow.transform, "Flare", Enemy);
        Add<ParticleSystemRenderer>(glow.transform, "Shine", Enemy);

        Particles(go.transform, "Explosion");
        Particles(go.transform, "Hit");
        Particles(go.transform, "MissilieHit");

        Enemy enemy = go.AddComponent<Enemy>();
        enemy.shipColor = new Color(1f, 0.2f, 0.2f, 1f);
        // Slower than the ship (300) and the gun's shots: an enemy that swoops in ahead is shot at
        // and, later, overtaken.
        enemy.speed = 250f;
        return go;
    }

    /// <summary>
    /// Orb + BoxCollider (trigger) + AudioSource; child 0 is the visual. The box is 16 deep: contacts
    /// are only seen where boxes overlap at a fixed step, and a boosted ship moves 18 units a step.
    /// </summary>
    static GameObject OrbPrefab()
    {
        GameObject go = Box(null, "Orb", OrbLayer, new Vector3(0f, -1000f, 0f), new Vector3(8f, 8f, 16f), true);
        go.AddComponent<AudioSource>();
        Child(go.transform, "OrbVisual", OrbLayer);
        go.AddComponent<Orb>();
        return go;
    }

    /// <summary>
    /// Powerup with one child per variant, in PowerupType order up to Jump (Powerup casts the
    /// child index to PowerupType and leaves the last child, Jump, out until the power quest is done).
    /// </summary>
    static GameObject PowerupPrefab()
    {
        GameObject go = Box(null, "Powerup", PowerupLayer, new Vector3(0f, -1000f, 0f), new Vector3(6f, 6f, 6f), true);
        int last = (int)PowerupType.Jump;
        for (int i = 0; i <= last; i++)
        {
            Child(go.transform, Enum.GetName(typeof(PowerupType), i) ?? ("Variant" + i), PowerupLayer);
        }
        go.AddComponent<Powerup>();
        return go;
    }

    /// <summary>Projectile + ParticleSystem + Rigidbody + BoxCollider (trigger).</summary>
    static GameObject ProjectilePrefab(string name, ProjectileType type, bool missile)
    {
        GameObject go = Box(null, name, ProjectileLayer, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f), true);
        go.AddComponent<ParticleSystem>();
        Body(go, true);
        Projectile projectile = go.AddComponent<Projectile>();
        projectile.type = type;
        projectile.damage = missile ? 60f : 40f;
        return go;
    }
}
