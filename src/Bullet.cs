/*
 * A pooled projectile stepped from BulletManager.FixedUpdate: SetValues sets damage, impact, speed
 * scale and ownership, and Initialize clears travel distance, trail and the destroy flag before
 * reuse. Each BulletUpdate sphere-casts ahead by this step's move distance, applies a hit to the
 * first entity or rigidbody or else leaves a pooled bullet hole, then moves. Removal is deferred
 * through the destroy flag, which a hit, more than 100 units of travel or Death sets; the next
 * BulletUpdate hands the bullet back to BulletManager.
 */
using UnityEngine;

public class Bullet : EntityBase {
    private Transform _transform;
    private TrailRenderer trail;

    private RaycastHit hit;

    [SerializeField]
    private float damage = 5;
    [SerializeField]
    private float speed = 5;
    [SerializeField]
    private float speedScale = 1;
    [SerializeField]
    private float impactForce = 1;
    [SerializeField]
    private LayerMask hitLayers;
    [SerializeField]
    private bool ignoreBulletTime = false;
    [SerializeField]
    private bool playerOwned = false;

    [SerializeField]
    private GameObject bulletHoleDecal = null, bulletHoleParticle = null;

    private float distanceTravelled = 0;

    private bool destroy = false;

    private void Awake() {
        _transform = transform;
        trail = GetComponent<TrailRenderer>();
    }

    public void SetValues(float newDamage, float newImpact, float newScale, bool ignore, bool pOwned) {
        damage = newDamage;
        impactForce = newImpact;
        // Bullets not owned by the player fly slower: a scale of 1.75 becomes 1.
        speedScale = pOwned ? newScale : newScale / 1.75f;
        ignoreBulletTime = ignore;
        playerOwned = pOwned;
    }

    public override void Initialize() {
        base.Initialize();
        distanceTravelled = 0;
        trail.Clear();
        destroy = false;
    }

    public void BulletUpdate(float fixedDelta) {
        if (!GameManager.Instance.GameActive)
            return;

        if (destroy) {
            BulletManager.DestroyBullet(this);
            return;
        }

		// Worked example: speed 5, speedScale 1, fixedDelta 0.02 and a time factor of 0.5 give
		// 0.05 units this step.
		float move = speed * speedScale * fixedDelta * (ignoreBulletTime ? TimeManager.DeltaMultiplier : TimeManager.TimeScale);

        // Overdrive freezes each bullet that does not ignore bullet time, and the cast then has
        // zero length.
        if (GameManager.Instance.Overdrive && !ignoreBulletTime) {
            move = 0;
        }

        if(Physics.SphereCast(_transform.localPosition, 0.03f, _transform.forward, out hit, move, hitLayers, QueryTriggerInteraction.Ignore)) {
            bool addDecal = true;

            // Searching down from the root finds the entity even when the collider hit belongs to
            // a child part.
            EntityBase hitEntity = hit.transform.root.GetComponentInChildren<EntityBase>();
            if(hitEntity) {
                Debug.Log("Entity hit by bullet", transform);
                hitEntity.Hit(damage, impactForce, hit.collider.transform, playerOwned);
                addDecal = false;
            }

            if (hit.rigidbody) {
                hit.rigidbody.AddForceAtPosition(_transform.forward * impactForce, hit.point, ForceMode.Impulse);
                addDecal = false;
            }

            if (addDecal) {
                GameObject bulletHole = PoolingSystem.Instance.InstantiateAPS("BulletHole", hit.point, Quaternion.identity);
                bulletHole.transform.up = hit.normal;
            }

            // The bullet still moves its full step past the hit point and is released on the next
            // call.
            destroy = true;
        }

        Debug.DrawLine(_transform.localPosition, _transform.localPosition + (_transform.forward * move), Color.blue);

        _transform.localPosition += _transform.forward * move;

        distanceTravelled += move;

        trail.time = 0.3f * TimeManager.DeltaMultiplier;

        if(distanceTravelled > 100) {
            destroy = true;
        }
    }

    public override void Death() {
        base.Death();
        destroy = true;
    }
}
