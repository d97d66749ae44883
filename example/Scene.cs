/*
 * Builds a playable scene in code and drives it. The constructor makes the player camera, the
 * pooled effect prefabs, the bullet, pistol and two enemy prefabs, the GameManager with its
 * TimeManager, a wall and the player's own pistol. AddSpawners then places the spawners, and Play
 * steps frames. Private serialized fields are filled by name through Engine.Set, which throws
 * MissingFieldException when no field has that name, so each name here must match the component's
 * own field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using RootMotion.FinalIK;

// The scene file as code, with its prefabs. Play runs the engine loop with the player's moves and
// hand controller.
public class Scene {
    /// <summary>
    /// The player's eye height, and also the local spot of each enemy's head sphere, so adding it
    /// to an enemy's position in Play aims at that head.
    /// </summary>
    public static readonly Vector3 HeadHeight = new Vector3(0, 1.6f, 0);
    public Transform Player = new GameObject("Player").transform;
    public GameManager Game;
    public Pistol PlayerPistol;
    public GameObject BulletPrefab = Engine.Prefab("Bullet"), PistolPrefab = Engine.Prefab("Pistol"), ArmedEnemy, UnarmedEnemy;
    /// <summary>
    /// Counts Shoot triggers taken from enemy weapons after each frame; the player's shots are not
    /// counted.
    /// </summary>
    public int EnemyShots;
    /// <summary>
    /// Frame time summed over all Play calls in unscaled seconds, so the player's pattern ignores
    /// bullet time.
    /// </summary>
    private float clock;

    // As the engine loads a scene: the last one's objects go first.
    public static Scene Build() {
        Engine.Reset();
        return new Scene();
    }

    private Scene() {
        Player.gameObject.AddComponent<Camera>();
        Player.position = HeadHeight;

        GameObject flash = Pooled("MuzzleFlash"), shell = Pooled("BulletShell"), audio = Engine.Prefab("TimedAudioSource");
        shell.AddComponent<Rigidbody>();
        audio.AddComponent<AudioSource>();
        audio.AddComponent<DestroyAudioTimer>();
        PoolingSystem pool = new GameObject("PoolingSystem").AddComponent<PoolingSystem>();
        Engine.Set(pool, "prefabs", new List<GameObject> { audio, shell, Pooled("BulletHole"), flash });
        new GameObject("EventSystem").AddComponent<EventSystem>();

        BulletPrefab.layer = 12;
        BulletPrefab.AddComponent<TrailRenderer>();
        BulletPrefab.AddComponent<SphereCollider>().radius = 0.03f;
        Bullet bullet = BulletPrefab.AddComponent<Bullet>();
        Engine.Set(bullet, "speed", 40f);
        // Walls on the default layer and enemy bodies on 11.
        Engine.Set(bullet, "hitLayers", (LayerMask)(1 << 0 | 1 << 11));

        // The monitor goes into the animator's behaviour list so WeaponBase.Awake finds it, and
        // each instance gets its own, since Instantiate copies state behaviours.
        PistolPrefab.AddComponent<Animator>().Behaviours.Add(new AnimationStateMonitor());
        PistolPrefab.AddComponent<MeshCollider>();
        Pistol pistol = PistolPrefab.AddComponent<Pistol>();
        pistol.Muzzle = Child(PistolPrefab, "Muzzle", new Vector3(0, 0, 0.2f)).transform;
        pistol.BulletShellEmitter = Child(PistolPrefab, "ShellEmitter", new Vector3(0, 0.05f, 0)).transform;
        pistol.BulletMeshHider = Child(PistolPrefab, "BulletMeshHider", Vector3.zero);
        pistol.MuzzleFlash = flash;
        // A clip's length is samples over frequency: 22050 / 44100 gives 0.5 s, and the click's
        // 4410 / 44100 gives 0.1 s.
        pistol.FiringAudio = AudioClip.Create("Shot", 22050, 1, 44100, false);
        pistol.EmptyAudio = AudioClip.Create("Click", 4410, 1, 44100, false);
        pistol.ReloadStartAudio = pistol.ReloadEndAudio = AudioClip.Create("Reload", 22050, 1, 44100, false);
        // Enemies never reload.
        pistol.Unlimited = true;

        ArmedEnemy = Enemy("ArmedEnemy", EnemyBase.SelectedWeapon.Pistol);
        UnarmedEnemy = Enemy("UnarmedEnemy", EnemyBase.SelectedWeapon.None);

        // Awake runs at once and sets GameManager.Instance; TimeManager's Start, run on the first
        // frame, reads PlayerTarget, which is set before then.
        Game = new GameObject("GameManager").AddComponent<GameManager>();
        Game.gameObject.AddComponent<TimeManager>();
        Game.PlayerTarget = Player;
        Game.WeaponPrefabs = new[] { null, PistolPrefab };
        Game.Audio = new GameManager.AudioMixers { TimedEffectsAudioMixer = new AudioMixerGroup(), UntimedEffectsAudioMixer = new AudioMixerGroup() };
        Engine.Set(Game, "bulletPrefab", BulletPrefab);

        GameObject wall = new GameObject("Wall");
        // A sphere of radius 100 centred at z -105 reaches z -5, a surface behind the player at
        // the origin, on the default layer that bullets hit.
        wall.transform.position = new Vector3(0, 0, -105);
        wall.AddComponent<SphereCollider>().radius = 100;

        // Instantiate activates the copy, so WeaponBase.Awake fills CurrentCapacity from Capacity
        // and finds its animator; the copied Unlimited is then turned off for the player.
        PlayerPistol = Object.Instantiate(PistolPrefab).GetComponent<Pistol>();
        PlayerPistol.transform.SetParent(Player);
        PlayerPistol.transform.localPosition = Vector3.zero;
        PlayerPistol.Unlimited = false;
        PlayerPistol.PlayerOwned = true;
    }

    // An armed enemy ahead that spawns at start, and an unarmed one released by the first kill.
    public void AddSpawners() {
        Spawner(new Vector3(0, 0, 8), ArmedEnemy);
        // No prefab of its own: its one spawn event names the unarmed enemy and asks for one kill.
        Spawner(new Vector3(-2, 0, 6), null, new EnemySpawner.SpawnEvent { EnemyPrefab = UnarmedEnemy, KillsToSpawn = 1 });
    }

    // Spawns at start, or after kills when given spawn events, facing the player.
    public EnemySpawner Spawner(Vector3 position, GameObject enemy, params EnemySpawner.SpawnEvent[] events) {
        GameObject go = new GameObject("EnemySpawner");
        go.transform.position = position;
        // Only the horizontal offset is used, so the spawner turns about y alone; from (0, 0, 8)
        // toward a player at the origin it faces -z.
        go.transform.rotation = Quaternion.LookRotation(new Vector3(Player.position.x - position.x, 0, Player.position.z - position.z));
        EnemySpawner spawner = go.AddComponent<EnemySpawner>();
        Engine.Set(spawner, "enemyPrefab", enemy);
        Engine.Set(spawner, "player", Player);
        Engine.Set(spawner, "spawnAfterKills", events.Length > 0);
        Engine.Set(spawner, "spawnEvents", events);
        return spawner;
    }

    // The player steps aside now and then; from the sixth second on the hand aims at the first
    // live enemy's head, pulls the trigger twice a second and reloads when empty.
    public void Play(float seconds) {
        for (float t = 0; t < seconds; t += Engine.FrameTime) {
            clock += Engine.FrameTime;
            // Moves during the first 1.5 s of every 4 s at 2 units/s, right while clock % 8 < 4
            // and left after, so 3 units out and 3 back every 8 s; 2 units/s is TimeManager's
            // default fullSpeed, so TimeScale heads for 1 while moving.
            if (clock % 4 < 1.5f)
                Player.position += Vector3.right * ((clock % 8 < 4 ? 2 : -2) * Engine.FrameTime);
            // An enemy is a target while the first collider on its root is enabled; with none,
            // target is null and the player neither turns nor fires.
            EnemyBase target = Game.Enemies.Find(enemy => enemy.GetComponent<Collider>().enabled);
            if (target)
                Player.rotation = Quaternion.LookRotation(target.transform.position + HeadHeight - Player.position);
            if (PlayerPistol.CurrentCapacity == 0)
                PlayerPistol.ReloadWeapon();
            // After second 6, firing is held for the first 0.25 s of each 0.5 s and released for
            // the rest.
            if (target && clock > 6 && clock % 0.5f < 0.25f)
                PlayerPistol.StartFiring();
            else
                PlayerPistol.StopFiring();
            Engine.Frame();

            foreach (EnemyBase enemy in Game.Enemies)
                if (enemy.Weapon && Shot(enemy.Weapon)) EnemyShots++;
            Shot(PlayerPistol);
        }
    }

    // The Shoot state's animation event ejects a shell, and the state machine takes the trigger.
    private static bool Shot(WeaponBase weapon) {
        // The trigger stays set until reset, so without ResetTrigger a single shot would eject a
        // shell every frame.
        if (!weapon.Animator.GetBool("Shoot")) return false;
        weapon.Animator.ResetTrigger("Shoot");
        weapon.BulletShellEject();
        return true;
    }

    private static GameObject Enemy(string name, EnemyBase.SelectedWeapon weapon) {
        GameObject enemy = Engine.Prefab(name);
        // Bullets hit layers 0 and 11, so this root sphere on layer 8 is left out of their sweeps,
        // while the child spheres below stay on layer 0 and are hit.
        enemy.layer = 8;
        Rigidbody body = enemy.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        enemy.AddComponent<SphereCollider>().center = new Vector3(0, 1, 0);
        enemy.AddComponent<NavMeshAgent>();
        enemy.AddComponent<Animator>().Behaviours.Add(new AnimationStateMonitor());
        enemy.AddComponent<AimIK>();
        Child(enemy, "Armature", Vector3.zero).AddComponent<Animator>().avatar = new Avatar();
        Sphere(enemy, "Body", new Vector3(0, 1, 0), 0.35f);
        GameObject particles = Child(enemy, "Particles", Vector3.zero);
        particles.SetActive(false);

        EnemyBase enemyBase = enemy.AddComponent<EnemyBase>();
        enemyBase.FistCollider = Sphere(enemy, "Fist", new Vector3(0.3f, 1.2f, 0.4f), 0.1f);
        enemyBase.WeaponHolder = Child(enemy, "WeaponHolder", new Vector3(0.3f, 1.4f, 0.4f)).transform;
        Engine.Set(enemyBase, "particles", particles);
        Engine.Set(enemyBase, "criticalParts", new List<Transform> { Sphere(enemy, "Head", HeadHeight, 0.15f).transform });
        Engine.Set(enemyBase, "movement", new EnemyBase.MovementValues());
        Engine.Set(enemyBase, "selectedWeapon", weapon);
        Engine.Set(enemyBase, "zeroFriction", new PhysicMaterial());
        Engine.Set(enemyBase, "maxFriction", new PhysicMaterial());
        return enemy;
    }

    private static GameObject Pooled(string name) {
        GameObject prefab = Engine.Prefab(name);
        prefab.AddComponent<DestroyTimer>();
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        return child;
    }

    private static SphereCollider Sphere(GameObject parent, string name, Vector3 localPosition, float radius) {
        SphereCollider sphere = Child(parent, name, localPosition).AddComponent<SphereCollider>();
        sphere.radius = radius;
        return sphere;
    }
}
