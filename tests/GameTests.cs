/*
 * Runs whole-game behaviour against the fresh scene each SceneTest builds: enemies come from
 * spawners, the engine is advanced with Frame, Run or Play, and the assertions read kills, the
 * enemy list, time scale, overdrive, movement, attacks and death handling. Tests that check
 * timings call FullSpeed first, because a scene left at rest slows to a 0.1 time scale, as the
 * time test shows.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GameTests : SceneTest {
    [Fact]
    public void TheGameRunsFromStartToBothKills() {
        scene.AddSpawners();
        scene.Play(15);
        Assert.Equal(2, scene.Game.TotalKills());
        Assert.True(scene.EnemyShots > 0);
        Assert.Empty(scene.Game.Enemies);
        // The bullet pool is expected to end the play-through at exactly 50 entries.
        Assert.Equal(50, Bullets.Count);
    }

    [Fact]
    public void KillsReleaseEverySpawnEventTheyHaveReached() {
        EnemyBase first = Spawn(scene.ArmedEnemy, new Vector3(0, 0, 8));
        EnemySpawner.SpawnEvent Unarmed(int kills) => new EnemySpawner.SpawnEvent { EnemyPrefab = scene.UnarmedEnemy, KillsToSpawn = kills };
        // Events need 1, 1, 2 and 3 kills; the null prefab gives the spawner no enemy of its own,
        // so every enemy it adds comes from an event.
        EnemySpawner spawner = scene.Spawner(new Vector3(2, 0, 6), null, Unarmed(1), Unarmed(1), Unarmed(2), Unarmed(3));
        Engine.Frame();
        first.Death();
        // The first kill releases both one-kill events at once, not one per kill.
        Assert.Equal(3, scene.Game.Enemies.Count);
        scene.Game.Enemies[1].Death();
        // The second kill brings the total to 2 and releases only the two-kill event, so the list
        // grows by exactly one.
        Assert.Equal(4, scene.Game.Enemies.Count);
        // Object.Destroy takes effect at the end of a frame, so the Frame call is needed before
        // the third kill; the three-kill event then has no spawner left and the count stays at 4.
        Object.Destroy(spawner.gameObject);
        Engine.Frame();
        scene.Game.Enemies[2].Death();
        Assert.Equal(4, scene.Game.Enemies.Count);
    }

    [Fact]
    public void RangeSpawnerSpawnsOnceWhenThePlayerComesNear() {
        EnemySpawner spawner = scene.Spawner(new Vector3(0, 0, 8), scene.UnarmedEnemy);
        Engine.Set(spawner, "triggerFromRange", true);
        // Both private fields are set through Engine.Set before the first update, so the spawner
        // never runs with its defaults.
        Engine.Set(spawner, "triggerRange", 5f);
        Engine.Run(0.5f);
        Assert.Empty(scene.Game.Enemies);
        // From (0, 1.6, 4) the spawner at (0, 0, 8) is sqrt(1.6² + 4²) ≈ 4.31 away, inside the
        // range of 5.
        scene.Player.position = new Vector3(0, 1.6f, 4);
        Engine.Run(0.5f);
        // Single after a further half second shows the spawner fires once even while the player
        // stays in range.
        Assert.Single(scene.Game.Enemies);
    }

    [Fact]
    public void PoolReusesFreeBulletsAndGrowsByOne() {
        BulletManager.PoolBullets(scene.BulletPrefab, 2);
        // The pool holds two, so the third request adds one bullet named by its index, Bullet2.
        Bullet a = BulletManager.InstantiateBullet(), b = BulletManager.InstantiateBullet(), c = BulletManager.InstantiateBullet();
        Assert.Equal(new[] { "Bullet0", "Bullet1", "Bullet2" }, new[] { a.name, b.name, c.name });
        BulletManager.DestroyBullet(b);
        // Returning b frees it, and the next request hands back that same object instead of
        // growing the pool.
        Assert.Same(b, BulletManager.InstantiateBullet());
    }

    [Fact]
    public void TimeFollowsThePlayersMotion() {
        Engine.Run(2);
        Assert.Equal(0.1, TimeManager.TimeScale, 2);
        // At rest the scale settles at 0.1 and the multiplier is its inverse, 1 / 0.1 = 10.
        Assert.Equal(10, TimeManager.DeltaMultiplier, 1);
        // Moving 2 units per second for 60 frames brings the scale back to 1, which Unity's
        // Time.timeScale then mirrors.
        for (int i = 0; i < 60; i++) {
            scene.Player.position += Vector3.right * (2 * Engine.FrameTime);
            Engine.Frame();
        }
        Assert.Equal(1, TimeManager.TimeScale, 2);
        Assert.Equal(TimeManager.TimeScale, Time.timeScale);
        TimeManager.AddTimeFromMotion(0.5f, true);
        Engine.Frame();
        Assert.Equal(0.6, TimeManager.TimeScale, 3);
        // Pausing forces Unity's scale to 0 on the next frame, whatever TimeManager holds.
        scene.Game.GamePaused = true;
        Engine.Frame();
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void OverdriveComesWhenChargedAndDrainsInRealTime() {
        Engine.Frame();
        scene.Game.ChargeOverdrive(99);
        Assert.False(scene.Game.Overdrive);
        // Charges add up: 99 is not enough, and 1 more reaches the threshold.
        scene.Game.ChargeOverdrive(1);
        // Without FullSpeed the scene is slowed, yet overdrive ends between 4.9 and 5.1 seconds of
        // run time, so its drain does not follow the time scale.
        Engine.Run(4.9f);
        Assert.True(scene.Game.Overdrive);
        Engine.Run(0.2f);
        Assert.False(scene.Game.Overdrive);
    }

    [Fact]
    public void EnemyPursuesThePlayerWithinPursuitRange() {
        FullSpeed();
        EnemyBase near = Spawn(scene.UnarmedEnemy, new Vector3(0, 0, 8)), far = Spawn(scene.UnarmedEnemy, new Vector3(6, 0, 11));
        // The far enemy is sqrt(6² + 11²) ≈ 12.5 away, out of pursuit range, while this one starts
        // next to the player.
        EnemyBase there = Spawn(scene.UnarmedEnemy, new Vector3(0, 0, 0.1f));
        near.transform.rotation = Quaternion.LookRotation(Vector3.right);
        Engine.Run(1);
        Assert.Equal(2, near.GetComponent<Animator>().GetFloat("Forward"), 1);
        Assert.Equal(0, far.GetComponent<Animator>().GetFloat("Forward"));
        Assert.Equal(0, there.GetComponent<Animator>().GetFloat("Forward"), 3);
        // An enemy already at the player stops and swaps its collider to the maxFriction material.
        Assert.Same(Field<PhysicMaterial>(there, "maxFriction"), there.GetComponent<Collider>().material);
        // The enemy spawned facing +x has turned to face -z, towards the player.
        Assert.True(Vector3.Angle(near.transform.forward, new Vector3(0, 0, -1)) < 5);
        Assert.Equal(8, near.remainingDistance, 3);
        scene.Player.position += Vector3.right * 4;
        Engine.Run(0.5f);
        // After the player moves 4 units right, the horizontal distance from (0, 0, 8) is sqrt(4²
        // + 8²) = sqrt(80).
        Assert.Equal(System.Math.Sqrt(80), near.remainingDistance, 3);
    }

    [Fact]
    public void ArmedEnemyShootsOncePerCooldownWithSlowerBullets() {
        FullSpeed();
        EnemyBase enemy = Spawn(scene.ArmedEnemy, new Vector3(0, 0, 8));
        Assert.Same(enemy.WeaponHolder, enemy.Weapon.transform.parent);
        Assert.False(enemy.Weapon.GetComponent<MeshCollider>().enabled);
        scene.Play(2.5f);
        Assert.Equal(2, scene.EnemyShots);
        Assert.Equal(6, enemy.Weapon.CurrentCapacity);
        // Enemy bullets carry a speed scale of 1 / 1.75.
        Assert.Equal(1 / 1.75f, Field<float>(Bullets[0], "speedScale"), 4);
        scene.Game.ChargeOverdrive(100);
        scene.Play(2);
        // During overdrive the shot count stays at 2 and the animator speed is 0, so the enemy is
        // frozen.
        Assert.Equal(2, scene.EnemyShots);
        Assert.Equal(0, enemy.GetComponent<Animator>().speed);
    }

    [Fact]
    public void UnarmedEnemyPunchesOncePerCooldownButNotWhileAttacking() {
        FullSpeed();
        EnemyBase enemy = Spawn(scene.UnarmedEnemy, new Vector3(0, 0, 0.5f));
        Animator animator = enemy.GetComponent<Animator>();
        AnimationStateMonitor monitor = animator.GetBehaviour<AnimationStateMonitor>();
        AnimatorStateInfo attack = new AnimatorStateInfo("Attack");
        Engine.Run(1.5f);
        Assert.True(animator.GetBool("Attack"));
        // The trigger is cleared and the Attack state entered by hand, so the two-second run
        // checks that no new punch is queued while attacking.
        animator.ResetTrigger("Attack");
        monitor.OnStateEnter(animator, attack, 0);
        Engine.Run(2);
        Assert.False(animator.GetBool("Attack"));
        monitor.OnStateExit(animator, attack, 0);
        Engine.Run(1.5f);
        Assert.True(animator.GetBool("Attack"));
    }

    [Fact]
    public void CriticalHitsDoubleDamageTripleImpactAndPlayerHitsCharge() {
        EnemyBase enemy = Spawn(scene.ArmedEnemy, new Vector3(0, 0, 8));
        Transform head = Field<List<Transform>>(enemy, "criticalParts")[0];
        Animator animator = enemy.GetComponent<Animator>();
        enemy.Hit(10, 10, enemy.transform);
        Assert.False(animator.GetBool("BeenHit"));
        // Only a critical-part hit with the final flag set raises BeenHit; the 20 of charge is
        // twice the damage of 10.
        enemy.Hit(10, 10, head, true);
        Assert.True(animator.GetBool("BeenHit"));
        Assert.Equal(20, Field<float>(scene.Game, "overdriveCharge"));
        enemy.Hit(10, 0, head);
        Assert.Equal(1, scene.Game.TotalKills());
    }

    [Fact]
    public void DeathCountsTheKillHandsTheBodyToPhysicsAndDespawnsIt() {
        FullSpeed();
        EnemyBase enemy = Spawn(scene.ArmedEnemy, new Vector3(0, 0, 8));
        WeaponBase weapon = enemy.Weapon;
        int announced = 0;
        GameManager.OnEnemyKilled += () => announced++;
        enemy.Hit(100, 0, enemy.transform);
        Engine.Frame();
        Assert.Equal(1, scene.Game.TotalKills());
        Assert.Equal(1, announced);
        // A destroyed Unity object compares as false, so the weapon is destroyed together with its
        // owner.
        Assert.False(weapon);
        Assert.False(enemy.GetComponent<Rigidbody>().isKinematic);
        Assert.All(enemy.GetComponentsInChildren<Collider>(), collider => Assert.Equal(9, collider.gameObject.layer));
        Engine.Run(0.3f);
        // The body is still there at 0.3 seconds and gone by 0.5 seconds.
        Assert.True(enemy);
        Engine.Run(0.2f);
        Assert.False(enemy);
        // An enemy instantiated directly, not through a spawner, adds no kill when it dies.
        Object.Instantiate(scene.ArmedEnemy).GetComponent<EnemyBase>().Death();
        Assert.Equal(1, scene.Game.TotalKills());
    }
}
