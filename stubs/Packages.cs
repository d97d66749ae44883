// Stand-ins for the Unity engine's navigation, UI event system, XR input and audio mixer
// (UnityEngine.AI, .EventSystems, .XR, .Audio) and the Final IK package
// (RootMotion.FinalIK). Paths run straight over a flat floor at the agent's height, and root
// motion, not the agent, would move the body. There is no pointer, and the IK solves nothing.
using System;
using UnityEngine;

namespace UnityEngine.AI {
    public class NavMeshPath {
        internal Vector3[] corners = new Vector3[0];

        public int GetCornersNonAlloc(Vector3[] results) {
            int count = Math.Min(corners.Length, results.Length);
            Array.Copy(corners, results, count);
            return count;
        }
    }

    public class NavMeshAgent : Behaviour {
        public float speed = 3.5f;
        [NonSerialized] public NavMeshPath path = new NavMeshPath();
        private int requestFrame = -1;
        private bool stopped;

        // A path asked for is ready on the next frame.
        public bool pathPending => Time.frameCount == requestFrame;

        public Vector3 desiredVelocity {
            get {
                if (stopped || !enabled || path.corners.Length < 2) return Vector3.zero;
                Vector3 toCorner = path.corners[1] - transform.position;
                return toCorner.magnitude < 0.01f ? Vector3.zero : toCorner.normalized * speed;
            }
        }

        public bool SetDestination(Vector3 target) {
            Vector3 start = transform.position;
            path.corners = new[] { start, new Vector3(target.x, start.y, target.z) };
            requestFrame = Time.frameCount;
            return true;
        }

        public void Stop() => stopped = true;
    }
}

namespace UnityEngine.Audio {
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : MonoBehaviour {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() => current = this;
        public bool IsPointerOverGameObject() => false;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.XR {
    public enum XRNode { LeftHand, RightHand }

    // A hand controller: it keeps the length of the last haptic impulse it was sent.
    public class InputDevice {
        public float LastDuration;

        public bool SendHapticImpulse(uint channel, float amplitude, float duration) {
            LastDuration = duration;
            return true;
        }
    }

    public static class InputDevices {
        private static readonly InputDevice[] devices = { new InputDevice(), new InputDevice() };
        public static InputDevice GetDeviceAtXRNode(XRNode node) => devices[(int)node];
    }
}

namespace RootMotion.FinalIK {
    public class AimIK : MonoBehaviour {
        public IKSolverAim solver = new IKSolverAim();
    }

    [Serializable]
    public class IKSolverAim {
        public Transform target;
    }
}
