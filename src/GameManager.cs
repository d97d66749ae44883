using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The game's start: pools the bullets, keeps the enemies that spawners hand over and moves
/// bullets and enemies every fixed step. It also counts kills and runs the overdrive charge.
/// </summary>
public class GameManager : MonoBehaviour {
    [System.Serializable]
    public class AudioMixers {
        public AudioMixerGroup TimedEffectsAudioMixer;
        public AudioMixerGroup UntimedEffectsAudioMixer;
    }

    public static GameManager Instance;
    public static event System.Action OnEnemyKilled;

    public Transform PlayerTarget;
    public GameObject[] WeaponPrefabs;
    public AudioMixers Audio;
    public readonly List<EnemyBase> Enemies = new List<EnemyBase>();

    public bool GameActive, GamePaused, Overdrive;

    [SerializeField]
    private GameObject bulletPrefab;
    [SerializeField]
    private float overdriveMax = 100, overdriveDuration = 5;

    private float overdriveCharge;
    private int totalKills;
    private int fullUpdateIndex;

    private void Awake() {
        Instance = this;
    }

    private void Start() {
        BulletManager.PoolBullets(bulletPrefab);
        GameActive = true;
    }

    private void Update() {
        if (!Overdrive)
            return;

        // A full charge drains over overdriveDuration of real time.
        overdriveCharge -= overdriveMax / overdriveDuration * TimeManager.RealTime;
        if (overdriveCharge <= 0) {
            overdriveCharge = 0;
            Overdrive = false;
        }
    }

    private void FixedUpdate() {
        BulletManager.FixedUpdate(Time.fixedDeltaTime);

        Enemies.RemoveAll(enemy => !enemy);
        if (Enemies.Count == 0)
            return;

        // Each step one enemy in turn gets the full update.
        fullUpdateIndex = (fullUpdateIndex + 1) % Enemies.Count;
        for (int i = 0; i < Enemies.Count; i++) {
            Enemies[i].FixedUpdateEnemy(i == fullUpdateIndex);
        }
    }

    public void RegisterEnemy(EnemyBase enemy) {
        Enemies.Add(enemy);
        enemy.Initialize();
    }

    public void EnemyKilled() {
        totalKills++;
        OnEnemyKilled?.Invoke();
    }

    public int TotalKills() {
        return totalKills;
    }

    public void ChargeOverdrive(float amount) {
        overdriveCharge = Mathf.Min(overdriveCharge + amount, overdriveMax);
        if (overdriveCharge >= overdriveMax)
            Overdrive = true;
    }
}
