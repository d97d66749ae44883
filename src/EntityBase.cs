/*
 * Base for damageable objects: Initialize restores Health from BaseHealth and clears Dead, Hit
 * subtracts damage and calls Death once Health reaches zero or less, and Death sets Dead while
 * clearing Initialized.
 */
using UnityEngine;

public class EntityBase : MonoBehaviour {
    protected bool Initialized = false;
    protected bool Dead = false;

    protected float Health = 50;
    [SerializeField]
    protected float BaseHealth = 50;

    public virtual void Initialize() {
        Health = BaseHealth;
        Initialized = true;
        Dead = false;
    }

    public virtual void Hit(float damage, float impact, Transform partHit, bool playerOwned = false) {
        if (Dead)
            return;

        Health -= damage;
        if(Health <= 0) {
            Death();
        }
    }

    public virtual void Death() {
        Dead = true;
        Initialized = false;
    }

	public virtual void AddForceAtPosition(Vector3 force, Vector3 point) {

	}

}
