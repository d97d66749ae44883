/*
 * Runs a pistol on each physics step. While the trigger is held and no reload is running,
 * FixedUpdate calls Shoot, which spawns a pooled bullet, muzzle flash and sound, and lowers
 * CurrentCapacity. While reloading, it counts CurrentReloadTime down and refills the magazine when
 * the count reaches zero. The animator's "Empty" flag and BulletMeshHider show whether the
 * magazine looks empty. HasFired is set by Shoot and cleared by StopFiring, so a non-automatic
 * pistol fires once per trigger press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class Pistol : WeaponBase
{

	public GameObject BulletMeshHider;

	private void OnEnable()
	{
		if (!Enabled) return;

		// A pistol that is re-enabled while empty goes back to its empty animation pose.
		if (CurrentCapacity <= 0)
		{
			Animator.SetBool("Empty", true);
		}
	}

	public override void StartFiring()
	{
		Firing = true;
	}

	public override void StopFiring()
	{
		Firing = false;
		HasFired = false;
	}

	public override void ReloadWeapon(bool immediate = false)
	{
		if (!Enabled) return;

		Reload(immediate);
	}

	private void FixedUpdate()
	{
		if (!Enabled) return;

		if (GameManager.Instance.GamePaused) return;

		// The same factor speeds both the animation and the reload countdown below: with a
		// multiplier of 2, a ReloadTime of 2 runs out after 1 second's worth of FixedDelta.
		Animator.speed = (IgnoreBulletTime || (PlayerOwned && GameManager.Instance.Overdrive) ? TimeManager.DeltaMultiplier : 1f);

		if (Firing && !Reloading)
		{
			Shoot();
		}
		else if (Reloading)
		{
			CurrentReloadTime -= TimeManager.FixedDelta * (IgnoreBulletTime || (PlayerOwned && GameManager.Instance.Overdrive) ? TimeManager.DeltaMultiplier : 1f);

			if (CurrentReloadTime <= 0)
			{
				//Create Audio
				GameObject audioGo = PoolingSystem.Instance.InstantiateAPS("TimedAudioSource");
				audioGo.transform.position = transform.position;
				DestroyAudioTimer timer = audioGo.GetComponent<DestroyAudioTimer>();
				timer.StartTimer(ReloadEndAudio, false);

				Reloading = false;
				CurrentCapacity = Capacity;
				Animator.ResetTrigger("Shoot");
				Animator.SetBool("Empty", false);
				BulletMeshHider.SetActive(false);
			}
		}
	}

	private void Reload(bool immediate)
	{
		if (!Enabled) return;

		if (Reloading) return;

		// The start sound plays only when rounds remain in the magazine.
		if (CurrentCapacity > 0)
		{
			//Create Audio
			GameObject audioGo = PoolingSystem.Instance.InstantiateAPS("TimedAudioSource");
			audioGo.transform.position = transform.position;
			DestroyAudioTimer timer = audioGo.GetComponent<DestroyAudioTimer>();
			timer.StartTimer(ReloadStartAudio, false);
		}

		if (immediate)
		{
			Reloading = false;
			// An immediate reload refills at once and leaves no countdown pending, so FixedUpdate
			// never sees Reloading.
			CurrentReloadTime = -1;
			CurrentCapacity = Capacity;

			BulletMeshHider.SetActive(false);
			Animator.SetBool("Empty", false);
		}
		else
		{
			Reloading = true;
			CurrentReloadTime = ReloadTime;

			BulletMeshHider.SetActive(true);
			Animator.SetBool("Empty", true);
		}
	}

	public override void BulletShellEject()
	{
		Rigidbody spawnedShell = PoolingSystem.Instance.InstantiateAPS("BulletShell", BulletShellEmitter.transform.position, BulletShellEmitter.transform.rotation).GetComponent<Rigidbody>();
		spawnedShell.velocity = spawnedShell.transform.right * 3f;
	}

	private void Shoot()
	{
		if (!Enabled) return;

		if (weaponMonitor.Firing || weaponMonitor.Empty) return;
		// An automatic pistol with no ammo also waits for a new press, so the empty click plays
		// once per press rather than on every step.
		if (!Automatic || CurrentCapacity <= 0)
		{
			if (HasFired) return;
		}

		if (EventSystem.current.IsPointerOverGameObject() || EventSystem.current.currentSelectedGameObject) return;

		HasFired = true;

		// Firing the last round shows the empty visuals; overdrive skips this because it consumes
		// no ammo.
		if (CurrentCapacity == 1 && !Unlimited && (!PlayerOwned || !GameManager.Instance.Overdrive))
		{
			Animator.SetBool("Empty", true);
			BulletMeshHider.SetActive(true);
		}
		else if (CurrentCapacity <= 0)
		{
			GameObject emptyAudioGo = PoolingSystem.Instance.InstantiateAPS("TimedAudioSource");
			emptyAudioGo.transform.position = transform.position;
			DestroyAudioTimer emptyTimer = emptyAudioGo.GetComponent<DestroyAudioTimer>();
			emptyTimer.StartTimer(EmptyAudio, false);

			// The empty click gets a shorter haptic pulse than a real shot.
			TriggerHaptic(TimeManager.FixedDelta * 2f);

			return;
		}

		if (PlayerOwned) TimeManager.AddTimeFromMotion(0.5f, true);

		Bullet bullet = BulletManager.InstantiateBullet();
		bullet.transform.localPosition = Muzzle.position;
		bullet.transform.localRotation = Muzzle.rotation;

		if (PlayerOwned && GameManager.Instance.Overdrive)
		{
			//Super fire.
			bullet.SetValues(Damage * 2f, ImpactForce * 2f, 3f, true, true);
		}
		else
		{
			bullet.SetValues(Damage, ImpactForce, BulletSpeedScale, BulletsIgnoreBulletTime, PlayerOwned);
		}

		bullet.Initialize();

		PoolingSystem.Instance.InstantiateAPS(MuzzleFlash.name, Muzzle.position, Muzzle.rotation);

		Animator.SetTrigger("Shoot");

		if (!Unlimited)
		{
			//Don't consume ammo if player is in super fire. :D 
			if (!PlayerOwned || !GameManager.Instance.Overdrive) CurrentCapacity--;
		}

		GameObject audioGo = PoolingSystem.Instance.InstantiateAPS("TimedAudioSource");
		audioGo.transform.position = transform.position;
		DestroyAudioTimer timer = audioGo.GetComponent<DestroyAudioTimer>();
		timer.StartTimer(FiringAudio, true);

		// In overdrive the firing sound plays at normal speed whatever the time scale.
		if (PlayerOwned && GameManager.Instance.Overdrive) timer.IgnoreTimeScale();
		TriggerHaptic(TimeManager.FixedDelta * 4f);
	}
}
