// Stand-in for the pooling package's PoolingSystem: a small working pool of the prefabs it is
// given, keyed by prefab name.
using System.Collections.Generic;
using UnityEngine;

public class PoolingSystem : MonoBehaviour {
    public static PoolingSystem Instance;

    [SerializeField]
    private List<GameObject> prefabs = new List<GameObject>();
    private readonly Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

    private void Awake() {
        Instance = this;
    }

    // Reuses an inactive instance of the named prefab, or instantiates a new one.
    public GameObject InstantiateAPS(string name) {
        GameObject prefab = prefabs.Find(p => p.name == name);
        if (!prefab) {
            Debug.LogError("PoolingSystem: no prefab named " + name);
            return null;
        }
        if (!pools.TryGetValue(name, out List<GameObject> pool))
            pools[name] = pool = new List<GameObject>();
        GameObject obj = pool.Find(o => o && !o.activeSelf);
        if (obj) {
            obj.SetActive(true);
        } else {
            obj = Instantiate(prefab);
            pool.Add(obj);
        }
        return obj;
    }

    public GameObject InstantiateAPS(string name, Vector3 position, Quaternion rotation) {
        GameObject obj = InstantiateAPS(name);
        if (obj) {
            obj.transform.position = position;
            obj.transform.rotation = rotation;
        }
        return obj;
    }

    public static void DestroyAPS(GameObject obj) {
        obj.SetActive(false);
    }
}
