// Stand-in for the Unity engine's physics (UnityEngine): colliders, rigidbodies and a sphere sweep.
// Spheres are the one shape the sweep knows, and nothing integrates motion.
using System;

namespace UnityEngine;
public class Collider : Component {
    public bool enabled = true, isTrigger;
    public PhysicMaterial material;
}

public class SphereCollider : Collider {
    public Vector3 center;
    public float radius = 0.5f;
}

public class MeshCollider : Collider { }

public class PhysicMaterial : Object { }

public enum RigidbodyConstraints { None, FreezeRotation }

public enum ForceMode { Impulse }

public enum QueryTriggerInteraction { UseGlobal, Ignore }

public struct LayerMask {
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public struct RaycastHit {
    public Vector3 point, normal;
    public Collider collider;
    public Transform transform;
    public Rigidbody rigidbody;
}

public class Rigidbody : Component {
    public Vector3 velocity, angularVelocity, centerOfMass;
    public RigidbodyConstraints constraints;
    public bool isKinematic, useGravity = true;
    public float mass = 1;
    public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
        if (isKinematic) return;
        velocity += force / mass;
        // Torque goes straight into angularVelocity, with no inertia tensor and no regard for
        // constraints; Unity divides by the inertia tensor, and FreezeRotation keeps the body from
        // turning.
        angularVelocity += Vector3.Cross(position - worldCenterOfMass, force);
    }
}

public static class Physics {
    // The nearest sphere collider that the swept sphere meets; those it overlaps at the start
    // are left out.
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
        hitInfo = default;
        float nearest = float.MaxValue;
        direction = direction.normalized;
        foreach (GameObject go in GameObject.all) {
            if (!go.activeInHierarchy || (layerMask & 1 << go.layer) == 0) continue;
            foreach (Component component in go.components) {
                if (component is not SphereCollider sphere || !sphere.enabled) continue;
                if (sphere.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 centre = sphere.transform.position + sphere.transform.rotation * sphere.center;
                Vector3 offset = origin - centre;
                float reach = radius + sphere.radius;
                float along = Vector3.Dot(offset, direction);
                float square = along * along - offset.sqrMagnitude + reach * reach;
                if (offset.sqrMagnitude < reach * reach || square < 0) continue;
                float distance = -along - MathF.Sqrt(square);
                if (distance < 0 || distance > maxDistance || distance >= nearest) continue;
                nearest = distance;
                Vector3 normal = (origin + direction * distance - centre) / reach;
                Rigidbody body = null;
                for (Transform t = sphere.transform; !body && t; t = t.parent) body = t.GetComponent<Rigidbody>();
                hitInfo = new RaycastHit { point = centre + normal * sphere.radius, normal = normal, collider = sphere, transform = sphere.transform, rigidbody = body };
            }
        }
        return nearest < float.MaxValue;
    }
}
