/*
 * Spawns enemies in one of three modes chosen in Start: with spawnAfterKills it listens to
 * GameManager.OnEnemyKilled and releases spawnEvents in order as total kills reach each threshold;
 * with triggerFromRange it spawns once when the player comes within triggerRange; otherwise it
 * spawns once at start. Every spawned enemy is registered with GameManager.
 */
using UnityEngine;

public class EnemySpawner : MonoBehaviour {
    [System.Serializable]
    public class SpawnEvent {
        public GameObject EnemyPrefab;
        public int KillsToSpawn = 1;
    }

    [SerializeField]
    private float triggerRange = 10;
    [SerializeField]
    private Transform player;

    [SerializeField]
    private GameObject enemyPrefab;
    EnemyBase enemy;
    [SerializeField]
    private bool triggerFromRange, spawnAfterKills;
    bool hasSpawned = false;

    [SerializeField]
    private SpawnEvent[] spawnEvents;
    int enemiesSpawned = 0;

    private void Start() {
        if(spawnAfterKills) {
            GameManager.OnEnemyKilled += CheckTotalKills;
        } else if(!triggerFromRange) {
            SpawnEnemy();
        }
    }

    private void Update() {
        // In range mode, the one spawn waits for the player to come within triggerRange.
        if(triggerFromRange && !spawnAfterKills && !hasSpawned && Vector3.Distance(player.position, transform.position) <= triggerRange) {
            SpawnEnemy();
        }
    }

    private void OnDestroy() {
        // The event is static, so the handler must be removed when this spawner goes away.
        GameManager.OnEnemyKilled -= CheckTotalKills;
    }

	private void CheckTotalKills() {
        // Every event whose threshold the kills have reached is released, in order.
        while(enemiesSpawned < spawnEvents.Length && GameManager.Instance.TotalKills() >= spawnEvents[enemiesSpawned].KillsToSpawn) {
            Debug.Log("spawned: " + enemiesSpawned + "|" + spawnEvents[enemiesSpawned].KillsToSpawn);
            SpawnEnemy();
        }
        // Once all events are out, the handler is removed and Update stops running.
        if(enemiesSpawned >= spawnEvents.Length) {
            Debug.Log("Unregistering OnEnemyKilled", transform);
            GameManager.OnEnemyKilled -= CheckTotalKills;
            this.enabled = false;
        }
    }

	private void SpawnEnemy() {
        if(spawnAfterKills) {
            // enemiesSpawned indexes the next event and its advance lets the loop move on; with
            // thresholds 1, 1, 3 and one kill, events 0 and 1 spawn and the loop stops at index 2.
            enemy = Instantiate(spawnEvents[enemiesSpawned].EnemyPrefab, transform.position, transform.rotation).GetComponent<EnemyBase>();
            enemiesSpawned++;
        } else {
            enemy = Instantiate(enemyPrefab, transform.position, transform.rotation).GetComponent<EnemyBase>();
        }
        GameManager.Instance.RegisterEnemy(enemy);
        hasSpawned = true;
    }
}
