/*
 * Checks the player's pistol, bullets, pooled effects and custom physics on a fresh scene. Tests
 * pull the trigger with StartFiring, advance the engine, and read the pool through Pooled and
 * Bullets to see what a shot produced. Bullet tests call BulletManager.FixedUpdate by hand with a
 * 0.02 step, so positions follow exactly from speed, step and TimeManager values. Haptics are read
 * from the right-hand XR device's LastDuration.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using Xunit;

public class WeaponTests : SceneTest {
    [Fact]
    public void PlayersShotSpendsARoundWithItsBulletFlashSoundPulseAndTime() {
        InputDevice hand = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
        // Zeroing LastDuration means any later value must come from this shot.
        hand.LastDuration = 0;
        Engine.Run(2);
        pistol.StartFiring();
        Engine.Run(0.25f);
        Assert.Equal(5, pistol.CurrentCapacity);
        Assert.True(Bullets[0].gameObject.activeSelf);
        Assert.True(Pooled("MuzzleFlash").activeSelf);
        Assert.Same(pistol.FiringAudio, Pooled("TimedAudioSource").GetComponent<AudioSource>().clip);
        // In slow time the firing pulse lasts four fixed steps, and the shot lifts the scale above
        // the 0.2 it would otherwise sit below.
        Assert.Equal(TimeManager.FixedDelta * 4, hand.LastDuration);
        Assert.True(TimeManager.TimeScale > 0.2f);
    }

    [Fact]
    public void OncePerPullUnlessAutomaticAndAnEmptyGunClicksOncePerPull() {
        FullSpeed();
        InputDevice hand = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
        pistol.StartFiring();
        Engine.Run(0.1f);
        // Holding the trigger spends only one round unless Automatic is set; automatic fire then
        // empties the remaining 5 within 0.1 seconds.
        Assert.Equal(5, pistol.CurrentCapacity);
        pistol.Automatic = true;
        Engine.Run(0.1f);
        Assert.Equal(0, pistol.CurrentCapacity);
        Assert.True(pistol.Animator.GetBool("Empty"));
        Assert.True(pistol.BulletMeshHider.activeSelf);
        pistol.StopFiring();
        // A fresh pull on an empty gun gives one click pulse of two fixed steps; holding on gives
        // none, as the zero after the next run shows.
        pistol.StartFiring();
        Engine.Run(0.1f);
        Assert.Equal(TimeManager.FixedDelta * 2, hand.LastDuration);
        hand.LastDuration = 0;
        Engine.Run(0.1f);
        Assert.Equal(0, hand.LastDuration);
    }

    [Fact]
    public void NoShotWhileAUIElementHasFocus() {
        FullSpeed();
        EventSystem.current.SetSelectedGameObject(new GameObject("Button"));
        pistol.StartFiring();
        Engine.Run(0.1f);
        // With a UI element selected the pull spends nothing, so the magazine stays at 6.
        Assert.Equal(6, pistol.CurrentCapacity);
    }

    [Fact]
    public void OverdriveSuperFireSpendsNoRound() {
        FullSpeed();
        Engine.Frame();
        scene.Game.ChargeOverdrive(100);
        pistol.StartFiring();
        Engine.Run(0.1f);
        Assert.Equal(6, pistol.CurrentCapacity);
        // Super fire leaves the magazine full and gives a bullet damage of 20, and its sound goes
        // to the untimed mixer group.
        Assert.Equal(20, Field<float>(Bullets[0], "damage"));
        Assert.Same(scene.Game.Audio.UntimedEffectsAudioMixer, Pooled("TimedAudioSource").GetComponent<AudioSource>().outputAudioMixerGroup);
    }

    [Fact]
    public void TimedReloadRunsOnScaledStepsOrRealTimeInOverdriveImmediateAtOnce() {
        Engine.Frame();
        pistol.CurrentCapacity = 2;
        pistol.ReloadWeapon();
        Assert.Same(pistol.ReloadStartAudio, Pooled("TimedAudioSource").GetComponent<AudioSource>().clip);
        Assert.True(pistol.Animator.GetBool("Empty"));
        // Without FullSpeed the reload runs on slowed steps and is unfinished after 1.5 seconds;
        // once overdrive is charged it completes within one more second.
        Engine.Run(1.5f);
        Assert.True(pistol.Reloading);
        scene.Game.ChargeOverdrive(100);
        Engine.Run(1);
        Assert.False(pistol.Reloading);
        Assert.Equal(6, pistol.CurrentCapacity);
        Assert.False(pistol.Animator.GetBool("Empty"));
        Assert.False(pistol.BulletMeshHider.activeSelf);
        pistol.CurrentCapacity = 0;
        // The true argument refills at once, with no Reloading phase.
        pistol.ReloadWeapon(true);
        Assert.Equal(6, pistol.CurrentCapacity);
        Assert.False(pistol.Reloading);
    }

    [Fact]
    public void EjectedShellFliesRightAndGoesBackToThePoolStill() {
        FullSpeed();
        Engine.Frame();
        pistol.BulletShellEject();
        Rigidbody shell = Pooled("BulletShell").GetComponent<Rigidbody>();
        // The shell leaves at 3 units per second along +x, and after about a second it is back in
        // the pool with its velocity cleared.
        Assert.Equal(3, shell.velocity.x, 3);
        Engine.Run(1.1f);
        Assert.False(shell.gameObject.activeSelf);
        Assert.Equal(0, shell.velocity.x);
    }

    [Fact]
    public void StereoSoundIgnoringTimeGetsAFreshPitchAndGoesBackAfterItsClip() {
        FullSpeed();
        Engine.Frame();
        AudioSource source = PoolingSystem.Instance.InstantiateAPS("TimedAudioSource").GetComponent<AudioSource>();
        source.pitch = 2;
        source.GetComponent<DestroyAudioTimer>().StartTimerStereo(pistol.FiringAudio, true);
        // A stereo clip that ignores time replaces the preset pitch of 2 with one from 0.9 to 1
        // and sets the spatial blend to 0; after the clip the source is silenced and deactivated.
        Assert.InRange(source.pitch, 0.9f, 1);
        Assert.Equal(0, source.spatialBlend);
        Assert.True(source.isPlaying);
        Engine.Run(0.6f);
        Assert.Equal(0, source.volume);
        Assert.False(source.gameObject.activeSelf);
    }

    [Fact]
    public void BulletMovesByScaledStepFreezesInOverdriveAndStopsWhenInactive() {
        Engine.Run(2);
        Bullet bullet = Fire(Vector3.zero, Vector3.forward);
        BulletManager.FixedUpdate(0.02f);
        // After 2 seconds at rest the scale is 0.1, so this step moves 40 × 0.02 × 0.1 = 0.08.
        float z = 40 * 0.02f * TimeManager.TimeScale;
        Assert.Equal(z, bullet.transform.position.z, 4);
        scene.Game.ChargeOverdrive(100);
        BulletManager.FixedUpdate(0.02f);
        Assert.Equal(z, bullet.transform.position.z, 4);
        // The fourth argument set to true moves the bullet by the multiplier even during
        // overdrive, 40 × 0.02 × DeltaMultiplier per step.
        bullet.SetValues(50, 2, 1, true, true);
        BulletManager.FixedUpdate(0.02f);
        z += 40 * 0.02f * TimeManager.DeltaMultiplier;
        Assert.Equal(z, bullet.transform.position.z, 4);
        // With the game inactive, steps move nothing.
        scene.Game.GameActive = false;
        BulletManager.FixedUpdate(0.02f);
        Assert.Equal(z, bullet.transform.position.z, 4);
    }

    [Fact]
    public void BulletDamagesTheEntityItHitsAndGoesBackAStepLater() {
        Spawn(scene.UnarmedEnemy, new Vector3(0, 0, 8));
        Bullet bullet = Fire(new Vector3(0, 1.6f, 7.5f), Vector3.forward);
        // From 7.5 the bullet reaches the enemy at 8 in the first step and kills it, but stays
        // active until the following step.
        BulletManager.FixedUpdate(0.02f);
        Assert.Equal(1, scene.Game.TotalKills());
        Assert.True(bullet.gameObject.activeSelf);
        BulletManager.FixedUpdate(0.02f);
        Assert.False(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void BulletLeavesAHoleFacingTheWallAndPushesARigidbody() {
        Engine.Frame();
        Fire(new Vector3(0, 0, -4.5f), new Vector3(0, 0, -1));
        BulletManager.FixedUpdate(0.02f);
        Transform hole = Pooled("BulletHole").transform;
        Assert.Equal(-5, hole.position.z, 3);
        // The hole lies on the surface at z = -5 with its up axis along +z, the direction the
        // bullet came from.
        Assert.Equal(1, hole.up.z, 3);
        GameObject crate = new GameObject("Crate");
        crate.transform.position = new Vector3(0, 0, 3);
        crate.AddComponent<SphereCollider>();
        Rigidbody body = crate.AddComponent<Rigidbody>();
        Fire(new Vector3(0, 0, 2), Vector3.forward);
        BulletManager.FixedUpdate(0.02f);
        // The crate is pushed along the bullet's path to 2 units per second.
        Assert.Equal(2, body.velocity.z, 3);
    }

    [Fact]
    public void BulletGoesBackPastAHundredUnitsOrWhenShotAndNoneMissesItsStep() {
        Engine.Frame();
        Bullet far = Fire(Vector3.zero, Vector3.up);
        // 200 steps upward carry the bullet past 100 units from the origin.
        for (int i = 0; i < 200; i++) BulletManager.FixedUpdate(0.02f);
        Assert.False(far.gameObject.activeSelf);
        Bullet shot = Fire(Vector3.zero, Vector3.up), next = Fire(Vector3.zero, Vector3.down);
        shot.Hit(100, 0, null);
        BulletManager.FixedUpdate(0.02f);
        Assert.False(shot.gameObject.activeSelf);
        // Next is still moved in the same step in which shot is returned, so no bullet skips its
        // step.
        Assert.True(next.transform.position.y < 0);
        shot.Initialize();
        shot.Hit(100, 0, null);
        // After Initialize, a hit again marks the bullet for return.
        Assert.True(Field<bool>(shot, "destroy"));
    }

    [Fact]
    public void CustomPhysicsAddsTheImpulseAndItsTorque() {
        GameObject box = new GameObject("Box");
        box.AddComponent<Rigidbody>();
        CustomPhysics physics = box.AddComponent<CustomPhysics>();
        physics.AddForceAtPosition(Vector3.forward, Vector3.right);
        Assert.Equal(1, Field<Vector3>(physics, "velocity").z);
        // The torque is r × F = right × forward = (1, 0, 0) × (0, 0, 1) = (0, -1, 0), giving -1
        // about y.
        Assert.Equal(-1, Field<Vector3>(physics, "angularVelocity").y);
    }
}
