// Stand-in for the Unity engine (UnityEngine): objects, components, messages, coroutines,
// Instantiate and Destroy, time and the camera. Engine is the host's part: prefabs, the loop, a
// scene reset and serialized fields set by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute { }

public class Object {
    [NonSerialized] internal bool destroyed;
    public virtual string name { get; set; }

    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
    public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);

    public static GameObject Instantiate(GameObject original) =>
        Instantiate(original, original.transform.position, original.transform.rotation);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
        // The copy keeps the original's name, where Unity appends "(Clone)" to it.
        GameObject copy = Engine.Copy(original);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        // The copy is always activated here, while Unity gives the clone the original's own active
        // state.
        copy.SetActive(true);
        return copy;
    }
}

public class GameObject : Object {
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal List<Component> components = new List<Component>();
    internal bool inScene = true;
    public int layer;
    public bool activeSelf { get; internal set; } = true;

    private GameObject() { all.Add(this); }

    public GameObject(string name) : this() {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => (Transform)components[0];

    public bool activeInHierarchy => activeSelf && !destroyed &&
        (transform.parent ? transform.parent.gameObject.activeInHierarchy : inScene);

    public void SetActive(bool value) {
        bool was = activeInHierarchy;
        activeSelf = value;
        if (was != activeInHierarchy) Engine.Activate(this, !was);
    }

    public T AddComponent<T>() where T : Component, new() {
        T component = new T { gameObject = this };
        components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) Engine.Enable(behaviour);
        return component;
    }

    public T GetComponent<T>() => components.Find(c => c is T) is T found ? found : default;

    /// <summary>
    /// Components of inactive children are included here, while Unity's GetComponentInChildren and
    /// GetComponentsInChildren skip inactive objects unless asked to include them.
    /// </summary>
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() {
        List<T> found = new List<T>();
        foreach (Component c in components)
            if (c is T t) found.Add(t);
        foreach (Transform child in transform.children)
            found.AddRange(child.gameObject.GetComponentsInChildren<T>());
        return found.ToArray();
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
}

public class Behaviour : Component {
    /// <summary>
    /// Setting enabled sends no OnEnable or OnDisable here; Unity sends them when it changes on an
    /// active object.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour {
    [NonSerialized] internal bool awake, started;
    [NonSerialized] internal List<Routine> routines = new List<Routine>();

    public void StartCoroutine(IEnumerator body) {
        Routine routine = new Routine { body = body };
        routines.Add(routine);
        if (!routine.Resume()) routines.Remove(routine);
    }
}

internal class Routine {
    public IEnumerator body;
    public float wait;
    public bool realTime;

    public bool Resume() {
        if (!body.MoveNext()) return false;
        wait = (body.Current as WaitForSeconds)?.seconds ?? 0;
        realTime = body.Current is WaitForSecondsRealtime;
        return true;
    }
}

public class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class WaitForSecondsRealtime : WaitForSeconds {
    public WaitForSecondsRealtime(float seconds) : base(seconds) { }
}

public class Transform : Component {
    internal List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get; internal set; }
    public Transform root => parent ? parent.root : this;

    public Vector3 position {
        get => parent ? parent.position + parent.rotation * localPosition : localPosition;
        set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
    }

    public Quaternion rotation {
        get => parent ? parent.rotation * localRotation : localRotation;
        set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up {
        get => rotation * Vector3.up;
        set => rotation = Quaternion.FromToRotation(Vector3.up, value);
    }

    public void SetParent(Transform newParent) {
        Vector3 keptPosition = position;
        Quaternion keptRotation = rotation;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        position = keptPosition;
        rotation = keptRotation;
    }
}

public class Camera : Behaviour {
    /// <summary>
    /// Any active object with an enabled camera counts, the earliest created first; Unity's
    /// Camera.main is an enabled camera tagged MainCamera.
    /// </summary>
    public static Camera main => GameObject.all.Find(go => go.activeInHierarchy && go.GetComponent<Camera>() is { enabled: true })?.GetComponent<Camera>();
}

public static class Time {
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float fixedDeltaTime { get; internal set; } = 0.02f;
    public static float timeScale { get; set; } = 1;
    public static int frameCount { get; internal set; }
}

public static class Debug {
    public static void Log(object message, Object context = null) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
}

public static class Engine {
    public const float FrameTime = 1 / 60f;
    internal static readonly List<Object> destroyQueue = new List<Object>();
    private static float fixedTime;
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // A prefab stays out of the scene: nothing in it wakes or runs until it is instantiated.
    public static GameObject Prefab(string name) => new GameObject(name) { inScene = false };

    public static void Set(object target, string field, object value) {
        for (Type type = target.GetType(); type != null; type = type.BaseType) {
            FieldInfo info = type.GetField(field, Members);
            if (info != null) {
                info.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    public static void Run(float seconds) {
        for (float t = 0; t < seconds; t += FrameTime) Frame();
    }

    // One frame: Start, the fixed steps that scaled time has reached, Update, coroutines.
    public static void Frame() {
        Time.frameCount++;
        Time.unscaledDeltaTime = FrameTime;
        Broadcast(null);
        for (fixedTime += FrameTime * Time.timeScale; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime) {
            Time.deltaTime = Time.fixedDeltaTime;
            Broadcast("FixedUpdate");
        }
        Time.deltaTime = FrameTime * Time.timeScale;
        Broadcast("Update");
        foreach (MonoBehaviour behaviour in Live(true)) {
            foreach (Routine routine in behaviour.routines.ToArray()) {
                routine.wait -= routine.realTime ? Time.unscaledDeltaTime : Time.deltaTime;
                if (routine.wait <= 0 && behaviour.routines.Contains(routine) && !routine.Resume())
                    behaviour.routines.Remove(routine);
            }
        }
        Flush();
    }

    public static void Reset() {
        destroyQueue.AddRange(GameObject.all);
        Flush();
        // Loading a scene in Unity leaves Time.timeScale as it was; this reset puts it back to 1.
        Time.timeScale = 1;
        fixedTime = 0;
    }

    private static IEnumerable<MonoBehaviour> Live(bool disabledToo) {
        foreach (GameObject go in GameObject.all.ToArray())
            foreach (Component component in go.components.ToArray())
                if (component is MonoBehaviour behaviour && (disabledToo || behaviour.enabled) && !behaviour.destroyed && go.activeInHierarchy)
                    yield return behaviour;
    }

    private static void Broadcast(string message) {
        foreach (MonoBehaviour behaviour in Live(false)) {
            if (!behaviour.started) {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            if (message != null) Send(behaviour, message);
        }
        Flush();
    }

    // Messages are found by name, private ones and those of base classes too.
    private static void Send(object target, string message) {
        for (Type type = target.GetType(); type != null; type = type.BaseType) {
            MethodInfo method = type.GetMethod(message, Members, Type.EmptyTypes);
            if (method != null) {
                // An exception thrown by a message goes up through Frame and stops the run, where
                // Unity logs it and carries on with the other scripts.
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    internal static void Enable(MonoBehaviour behaviour) {
        if (!behaviour.awake) {
            behaviour.awake = true;
            Send(behaviour, "Awake");
        }
        if (behaviour.enabled) Send(behaviour, "OnEnable");
    }

    internal static void Activate(GameObject go, bool active) {
        foreach (Component component in go.components.ToArray()) {
            if (component is not MonoBehaviour behaviour) continue;
            if (active) {
                Enable(behaviour);
            } else {
                if (behaviour.enabled) Send(behaviour, "OnDisable");
                behaviour.routines.Clear();
            }
        }
        foreach (Transform child in go.transform.children.ToArray())
            if (child.gameObject.activeSelf) Activate(child.gameObject, active);
    }

    private static void Flush() {
        while (destroyQueue.Count > 0) {
            Object obj = destroyQueue[0];
            destroyQueue.RemoveAt(0);
            if (obj is GameObject go && !go.destroyed) {
                go.SetActive(false);
                go.transform.parent?.children.Remove(go.transform);
                foreach (Transform t in go.GetComponentsInChildren<Transform>()) {
                    t.gameObject.destroyed = true;
                    foreach (Component component in t.gameObject.components) {
                        component.destroyed = true;
                        if (component is MonoBehaviour { awake: true }) Send(component, "OnDestroy");
                    }
                    GameObject.all.Remove(t.gameObject);
                }
            } else if (obj is Component component) {
                // A destroyed component gets neither OnDisable nor OnDestroy here, both of which
                // Unity sends.
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                (component as MonoBehaviour)?.routines.Clear();
            }
        }
    }

    // Copies a hierarchy with every field; references into it point to the copy's own objects, and
    // lists, arrays, serializable classes and state behaviours are copied too.
    internal static GameObject Copy(GameObject original) {
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        foreach (Transform t in original.GetComponentsInChildren<Transform>()) {
            map[t.gameObject] = Activator.CreateInstance(typeof(GameObject), true);
            foreach (Component component in t.gameObject.components)
                map[component] = Activator.CreateInstance(component.GetType());
        }
        foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            CopyFields(pair.Key, pair.Value, map);
        GameObject copy = (GameObject)map[original];
        copy.transform.parent = null;
        copy.inScene = true;
        copy.activeSelf = false;
        return copy;
    }

    private static void CopyFields(object from, object to, Dictionary<object, object> map) {
        for (Type type = from.GetType(); type != null; type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(Members))
                if (!field.IsDefined(typeof(NonSerializedAttribute))) field.SetValue(to, Map(field.GetValue(from), map));
    }

    private static object Map(object value, Dictionary<object, object> map) {
        if (value == null || value is string || value.GetType().IsValueType) return value;
        if (map.TryGetValue(value, out object mapped)) return mapped;
        Type type = value.GetType();
        if (value is IList list) {
            IList copy = type.IsArray ? Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < list.Count; i++) {
                if (type.IsArray) copy[i] = Map(list[i], map);
                else copy.Add(Map(list[i], map));
            }
            return copy;
        }
        if (value is StateMachineBehaviour || type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == typeof(Engine).Assembly) {
            object copy = Activator.CreateInstance(type, true);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
        return value;
    }
}
