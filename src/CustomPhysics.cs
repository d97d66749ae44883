/*
 * Accumulates a force on the child rigidbody as linear velocity plus the torque of that force
 * about the body's world centre of mass.
 */
using UnityEngine;
using UnityEngine.AI;
using RootMotion.FinalIK;

public class CustomPhysics : MonoBehaviour {
    private Rigidbody rigidbody;

    private Vector3 velocity = Vector3.zero;
    private Vector3 angularVelocity = Vector3.zero;

    private void Awake() {
        rigidbody = GetComponentInChildren<Rigidbody>();
    }

    public void AddForceAtPosition(Vector3 force, Vector3 point) {
        velocity += force;
        angularVelocity += Vector3.Cross(point - rigidbody.worldCenterOfMass, force);
    }
}
