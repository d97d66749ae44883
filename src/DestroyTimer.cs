/*
 * Each time the object is enabled, waits _timer seconds of scaled time, clears any child
 * rigidbody's motion so a reused instance starts still, then returns the object to PoolingSystem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyTimer : MonoBehaviour {
    [SerializeField]
    private float _timer = 1;

    private Rigidbody rigidbody;

    private void Awake() {
        rigidbody = GetComponentInChildren<Rigidbody>();
    }

    private void OnEnable() {
        StartCoroutine(DestroyInTime(_timer));
    }

    IEnumerator DestroyInTime(float t, bool realTime = false) {
        if(realTime) {
            yield return new WaitForSecondsRealtime(t);
        } else {
            // Scaled wait, so a zero Time.timeScale pauses it.
            yield return new WaitForSeconds(t);
        }

        
        if (rigidbody) {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }

        PoolingSystem.DestroyAPS(gameObject);
    }
}
