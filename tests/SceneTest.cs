/*
 * Shared fixture: each instance builds a fresh Scene in its field initializer, and helpers spawn
 * enemies, fire pooled bullets and read private or static fields by reflection. Tests run one at a
 * time because the bullet pool, the PoolingSystem singleton and the engine are shared static
 * state.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the example's scene anew.
public abstract class SceneTest {
    protected readonly Scene scene = Scene.Build();
    protected Pistol pistol => scene.PlayerPistol;
    /// <summary>
    /// Passing a Type makes Field read a static field.
    /// </summary>
    protected static List<Bullet> Bullets => Field<List<Bullet>>(typeof(BulletManager), "bulletPool");

    // The first instance of a pooled prefab.
    protected static GameObject Pooled(string name) =>
        Field<Dictionary<string, List<GameObject>>>(PoolingSystem.Instance, "pools")[name][0];

    protected void FullSpeed() => Engine.Set(scene.Game.GetComponent<TimeManager>(), "minimumTimeScale", 1f);

    /// <summary>
    /// The spawner produces its enemy on the next frame, and that enemy is taken as the last entry
    /// in the list.
    /// </summary>
    protected EnemyBase Spawn(GameObject prefab, Vector3 position) {
        scene.Spawner(position, prefab);
        Engine.Frame();
        return scene.Game.Enemies[^1];
    }

    protected static Bullet Fire(Vector3 from, Vector3 direction) {
        Bullet bullet = BulletManager.InstantiateBullet();
        bullet.transform.localPosition = from;
        bullet.transform.localRotation = Quaternion.LookRotation(direction);
        bullet.SetValues(50, 2, 1, false, true);
        // Initialize runs after SetValues, so the bullet starts with these values.
        bullet.Initialize();
        return bullet;
    }

    protected static T Field<T>(object target, string name) {
        FieldInfo field = null;
        // Walks up base types, since GetField does not return private fields declared on a base
        // class; a name found nowhere ends in a NullReferenceException once BaseType runs out.
        for (System.Type type = target as System.Type ?? target.GetType(); field == null; type = type.BaseType)
            field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        // Static fields are read with a null target.
        return (T)field.GetValue(target is System.Type ? null : target);
    }
}
