using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// What every weapon shares: the settings from its prefab, its firing and reload state, and the
/// animator and state monitor of its own model.
/// </summary>
public abstract class WeaponBase : MonoBehaviour {
    public bool Enabled = true;
    public int Capacity = 6;
    public float ReloadTime = 1;
    public bool Automatic, Unlimited, PlayerOwned, IgnoreBulletTime, BulletsIgnoreBulletTime;
    public float Damage = 10, ImpactForce = 1, BulletSpeedScale = 1;
    public Transform Muzzle, BulletShellEmitter;
    // A pooled prefab: its name is the pool's key.
    public GameObject MuzzleFlash;
    public AudioClip FiringAudio, EmptyAudio, ReloadStartAudio, ReloadEndAudio;

    public int CurrentCapacity;
    public float CurrentReloadTime;
    public bool Firing, HasFired, Reloading;

    public Animator Animator;
    protected AnimationStateMonitor weaponMonitor;

    [SerializeField]
    private XRNode hand = XRNode.RightHand;

    private void Awake() {
        CurrentCapacity = Capacity;
        Animator = GetComponent<Animator>();
        weaponMonitor = Animator.GetBehaviour<AnimationStateMonitor>();
    }

    public abstract void StartFiring();
    public abstract void StopFiring();
    public abstract void ReloadWeapon(bool immediate = false);
    public abstract void BulletShellEject();

    protected void TriggerHaptic(float duration) {
        // Only the player's weapons pulse the controller of the hand that holds them.
        if (PlayerOwned)
            InputDevices.GetDeviceAtXRNode(hand).SendHapticImpulse(0, 1, duration);
    }
}
