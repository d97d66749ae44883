/*
 * A NavMeshAgent enemy stepped through FixedUpdateEnemy. Awake caches components, sets collider
 * layers and moves the child armature's avatar onto the root Animator; Initialize aims at
 * GameManager.PlayerTarget, requests a path and equips the selected weapon, and stepping begins
 * only after base.Initialize. Each step counts down the attack cooldown, fires or triggers a melee
 * attack by path distance, scales the animator by game time, refreshes the path on full updates
 * and steers toward the agent's desired velocity. Hit doubles damage on critical parts and builds
 * recoil; Death hands the body to physics and destroys it 0.4 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using RootMotion.FinalIK;

public class EnemyBase : EntityBase {
    [System.Serializable]
    public class MovementValues {
        public float ViewRange = 15;
        public float PursuitRange = 10;
        public float StoppingDistance = 0.2f;
    }

    private new Rigidbody rigidbody;
    private Animator animator;
    [SerializeField]
    private Collider collider;
    [SerializeField]
    private GameObject particles;
    private NavMeshAgent agent;
    private AimIK aimIK;

    [SerializeField]
    private AnimationStateMonitor animStateMonitor;

    [SerializeField]
    private bool walkByDefault = false;
    [SerializeField]
    private bool unscaledTime = false;

    [SerializeField]
    private LayerMask environmentLayerMask;

    [SerializeField]
    private PhysicMaterial zeroFriction, maxFriction;

    [SerializeField]
    private float moveSpeed = 1;
    [SerializeField]
    private float turnSpeed = 5;

    private bool onGround = true;
    
    [SerializeField]
    private float impactResistance = 25;

    [SerializeField]
    private MovementValues movement;
    private WeaponBase equippedWeapon;
    private Transform currentTarget;
    Vector3 lastTargetPosition;
    [SerializeField]
    private bool hasWeapon;

    [SerializeField]
    private SelectedWeapon selectedWeapon;

    public WeaponBase Weapon;
    public Transform WeaponHolder;
    public Collider FistCollider;

    private float forwardSpeed = 0;

    public float remainingDistance;

    private float jumpTimer = 0;
    /// <summary>
    /// Corner buffer shared by path requests and RemainingDistance; GetCornersNonAlloc stores at
    /// most 15 corners, so only those count toward the distance.
    /// </summary>
    private Vector3[] corners = new Vector3[15];
    /// <summary>
    /// Attack cooldown in scaled seconds, reset to 1 after each shot or melee trigger.
    /// </summary>
    float attackTimer = 1;
    [SerializeField]
    private float pistolIkWeight = 0;

    [SerializeField]
    private float directionDot = 0;

    [SerializeField]
    private List<Transform> criticalParts = new List<Transform>();

    private Collider[] colliders;
    float recoilAmount;

    private bool canAttack;
    [SerializeField]
    private float animatorSpeed = 1;

    private Vector3 customVelocity, customAngularVelocity;

    private bool gettingDestination;
    private float groundTimer;

    public enum SelectedWeapon { None, Pistol, Shotgun}

    private void Awake() {
        rigidbody = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        agent = GetComponent<NavMeshAgent>();
        currentTarget = Camera.main.transform;
        aimIK = GetComponentInChildren<AimIK>();
        colliders = GetComponentsInChildren<Collider>();
        // The root collider keeps its layer; FistCollider goes to layer 9 and every other child
        // collider to layer 11.
        for (int i = 0; i < colliders.Length; i++) {
            if (colliders[i] == collider)
                continue;
            if(colliders[i] == FistCollider) {
                colliders[i].gameObject.layer = 9;
            } else
                colliders[i].gameObject.layer = 11;
        }

        SetupAnimator();
    }

    public override void Initialize() {
        currentTarget = GameManager.Instance.PlayerTarget;

        // The path request runs over frames, and until it finishes RemainingDistance reports
        // infinity.
        StartCoroutine(NewDestination(currentTarget.position));

        particles.SetActive(true);

        animStateMonitor = animator.GetBehaviour<AnimationStateMonitor>();

        hasWeapon = (selectedWeapon != SelectedWeapon.None);
        if(hasWeapon) {
            // The enum value is the prefab index: Pistol casts to 1 and Shotgun to 2.
            GameObject newWeapon = Instantiate(GameManager.Instance.WeaponPrefabs[(int)selectedWeapon]);
            newWeapon.transform.SetParent(WeaponHolder);
            newWeapon.transform.localPosition = Vector3.zero;
            newWeapon.transform.localRotation = Quaternion.identity;
            MeshCollider[] cols = newWeapon.GetComponentsInChildren<MeshCollider>();
            for (int i = 0; i < cols.Length; i++) {
                cols[i].enabled = false;
            }
            Weapon = newWeapon.GetComponent<WeaponBase>();
        }

        animator.SetLayerWeight(1, hasWeapon ? 1 : 0);

        aimIK.enabled = hasWeapon;
        aimIK.solver.target = currentTarget;

        // Runs last, so FixedUpdateEnemy stays idle until weapon and IK are set up.
        base.Initialize();
    }

    public override void Hit(float damage, float impact, Transform partHit, bool playerOwned = false) {
        if (Dead) {
            return;
        }
        canAttack = false;

        // Critical parts double damage and triple impact, so 5 damage and impact 1 become 10 and
        // 3, and the doubled damage also feeds the overdrive charge.
        if(criticalParts.Contains(partHit)) {
            damage *= 2;
            impact *= 3;
        }

        if(playerOwned) {
            GameManager.Instance.ChargeOverdrive(damage);
        }

        Health -= damage;
        if (Health <= 0) {
            Death();
            return;
        }

        // Recoil builds only on hits the enemy survives; with impactResistance 25 and impact 3 per
        // hit, the ninth hit reaches 27 and triggers BeenHit.
        recoilAmount += impact;
        if(recoilAmount > impactResistance) {
            animator.SetTrigger("BeenHit");
            recoilAmount = 0;
        }
    }

    public override void Death() {
        if(!Initialized) {
            Debug.LogError("Death called before Initialized?");
            return;
        }
        canAttack = false;

        GameManager.Instance.EnemyKilled();

        // Navigation, animation and IK are switched off so the now non-kinematic rigidbody moves
        // freely, without gravity.
        collider.enabled = false;
        rigidbody.constraints = RigidbodyConstraints.None;
        rigidbody.isKinematic = false;
        rigidbody.useGravity = false;
        
        agent.Stop();
        agent.enabled = false;
        animator.applyRootMotion = false;
        animator.enabled = false;
        aimIK.enabled = false;
        if(Weapon) {
            Object.Destroy(Weapon.gameObject);
            Weapon = null;
            hasWeapon = false;
        }
        
        // Every collider, the fist and root included, moves to layer 9 after death.
        for (int i = 0; i < colliders.Length; i++) {
            colliders[i].gameObject.layer = 9;
        }
        base.Death();
        StartCoroutine(Despawn());
    }

    IEnumerator Despawn() {
        float elapsed = 0;
        // Counts scaled frame time, so slowing time delays the despawn.
        while(elapsed < 0.4f) {
            elapsed += Time.deltaTime;
            yield return null;
        }
        Debug.Log("Time up - destroying! (" + elapsed + ")");
        Object.Destroy(gameObject);
    }
    
    private void SetupAnimator() {
        Animator[] anims = GetComponentsInChildren<Animator>();
        // The last child Animator that is not on the root becomes the armature; its avatar goes to
        // the root Animator and the child one is destroyed, so only the root Animator drives the
        // rig.
        Animator armature = GetComponentInChildren<Animator>();
        for(int i = 0; i < anims.Length; i++) {
            if (anims[i].transform == transform)
                continue;
            armature = anims[i];
        }

        animator = gameObject.GetComponent<Animator>();
        animator.avatar = armature.avatar;
        Destroy(armature);


        animStateMonitor = animator.GetBehaviour<AnimationStateMonitor>();
    }

    public bool CanAttack() {
        return canAttack;
    }
    
    public void CanDamage(int canDamage) {
        canAttack = canDamage > 0;
    }

    public virtual void FixedUpdateEnemy(bool fullUpdate = false) {
        if (Dead || !Initialized) {
            return;
        }

        if(attackTimer > 0 && !animStateMonitor.Attacking) {
            attackTimer -= Time.deltaTime * TimeManager.TimeScale;
        }

        // Firing is stopped every step and restarted only once the cooldown has run out, which the
        // attack animation holds.
        if (hasWeapon) {
            Weapon.StopFiring();
        }

        if (!GameManager.Instance.Overdrive) {
            // Armed enemies fire within 10 units of path distance; unarmed ones trigger a melee
            // attack within 1 unit when not already attacking or falling.
            if (actualTargetDistance <= 10 && hasWeapon) {

                if (attackTimer <= 0) {
                    Weapon.StartFiring();
                    attackTimer = 1;
                }
            } else if (actualTargetDistance <= 1f && !hasWeapon && !animStateMonitor.Attacking && !animStateMonitor.Falling) {
                //attack anim

                if (attackTimer <= 0) {
                    animator.SetTrigger("Attack");
                    attackTimer = 1;
                }
            }
        }

        // Overdrive freezes the animator, and unscaledTime enemies follow DeltaMultiplier instead
        // of TimeScale.
        float scale = unscaledTime ? TimeManager.DeltaMultiplier : TimeManager.TimeScale;

        if (GameManager.Instance.Overdrive) {
            scale = 0;
        }

        animator.speed = scale;
        animator.SetFloat("Forward", forwardSpeed, 0.1f, TimeManager.RealTime * scale);

        animatorSpeed = animator.speed;

        // During an attack the path is not refreshed and the enemy does not turn.
        if (animStateMonitor.Attacking)
            return;

        if (fullUpdate) {
            remainingDistance = RemainingDistance();
            actualTargetDistance = remainingDistance;

            // A new path is requested only when none is pending and the target has moved more than
            // 3 units while the enemy is over 5 away, or more than 0.5 units while under 5; at
            // exactly 5 neither applies.
            if (remainingDistance > 5 && Vector3.Distance(currentTarget.position, lastTargetPosition) > 3 && !gettingDestination) {
                lastTargetPosition = currentTarget.position;
                StartCoroutine(NewDestination(currentTarget.position));

            } else if (remainingDistance < 5 && Vector3.Distance(currentTarget.position, lastTargetPosition) > 0.5f && !gettingDestination) {
                lastTargetPosition = currentTarget.position;
                StartCoroutine(NewDestination(currentTarget.position));
            }
        }

        

        Vector3 desired = agent.desiredVelocity;

        collider.material = zeroFriction;
        // With default ranges, beyond 10 units the enemy idles, between 0.2 and 10 it walks at 1
        // or runs at 2, and closer it stops and takes the high-friction material.
        if (actualTargetDistance > movement.PursuitRange) {
            forwardSpeed = 0;
        } else if (actualTargetDistance > movement.StoppingDistance) {
            forwardSpeed = walkByDefault ? 1 : 2; //run
        } else { //stop
            forwardSpeed = 0;
            collider.material = maxFriction;
        }

        aimIK.enabled = hasWeapon && !GameManager.Instance.Overdrive;

        // Turning needs more than twice the stopping distance, 0.4 units by default; the desired
        // velocity is flattened to the horizontal and the lerp is skipped within 1 degree.
        if (actualTargetDistance > movement.StoppingDistance * 2 && desired.sqrMagnitude > 0 && !GameManager.Instance.Overdrive) {
            Quaternion targetRotation = Quaternion.LookRotation(Vector3.Scale(desired, new Vector3(1, 0, 1)));
            if (Quaternion.Angle(transform.rotation, targetRotation) > 1) {
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.fixedDeltaTime * turnSpeed * (unscaledTime ? 1 : TimeManager.TimeScale));
            }
        }
    }

	/// <summary>
	/// Path length from the latest full update; steps in between reuse this value.
	/// </summary>
	private float actualTargetDistance;

	private IEnumerator NewDestination(Vector3 destination) {
        gettingDestination = true;
        agent.SetDestination(GameManager.Instance.PlayerTarget.position);
        while (agent.pathPending) {
            yield return null;
        }

        agent.path.GetCornersNonAlloc(corners);
        gettingDestination = false;
    }

    private float RemainingDistance() {
        if (gettingDestination)
            return Mathf.Infinity;

        // Sums the leg from the current position to the first corner and each corner-to-corner
        // leg: from (0,0,0) with corners (0,0,3) and (4,0,3) that is 3 + 4 = 7.
        int c = agent.path.GetCornersNonAlloc(corners);
        if (c == 0)
            return Mathf.Infinity;
        float distance = Vector3.Distance(transform.position, corners[0]);
        for (int i = 1; i < c; ++i) {
            distance += Vector3.Distance(corners[i - 1], corners[i]);
        }

        return distance;
    }

    bool CheckGround() {
        RaycastHit hit;
        // Casts a 0.25-radius sphere down for one unit from one unit up the enemy's up axis;
        // ground steeper than 30 degrees does not count.
        if(Physics.SphereCast(transform.position + transform.up, 0.25f, Vector3.down, out hit, 1, environmentLayerMask)) {
            if(Vector3.Angle(hit.normal, Vector3.up) < 30) {
                groundTimer = 0.2f;
                return true;
            }
        }

        // After leaving ground the enemy still counts as grounded for 0.2 seconds with no physics
        // material, then gets the zero-friction one.
        groundTimer -= Time.fixedDeltaTime;
        if(groundTimer > 0) {
            collider.material = null;
            return true;
        }
        collider.material = zeroFriction;
        return false;
    }

    public override void AddForceAtPosition(Vector3 force, Vector3 point) {
        customVelocity += force;
        customAngularVelocity += Vector3.Cross(point - rigidbody.worldCenterOfMass, force);
    }
}
