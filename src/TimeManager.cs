using UnityEngine;

/// <summary>
/// Bullet time: TimeScale follows how fast the player moves, from minimumTimeScale standing still
/// to 1 at fullSpeed, and the engine's time follows TimeScale.
/// </summary>
public class TimeManager : MonoBehaviour {
    public static float TimeScale { get; private set; } = 1;
    // Turns a step of scaled time back into real time.
    public static float DeltaMultiplier => 1 / TimeScale;
    public static float FixedDelta => Time.fixedDeltaTime;
    public static float RealTime => Time.unscaledDeltaTime;

    [SerializeField]
    private float minimumTimeScale = 0.1f;
    [SerializeField]
    private float fullSpeed = 2;
    [SerializeField]
    private float easeSpeed = 5;

    private static float addedTime;
    private static bool addedInstant;
    private Vector3 lastPosition;

    private void Awake() {
        TimeScale = 1;
        addedTime = 0;
        addedInstant = false;
    }

    private void Start() {
        lastPosition = GameManager.Instance.PlayerTarget.position;
    }

    private void Update() {
        Vector3 position = GameManager.Instance.PlayerTarget.position;
        float speed = Vector3.Distance(position, lastPosition) / RealTime;
        lastPosition = position;

        float target = Mathf.Clamp(Mathf.Lerp(minimumTimeScale, 1, speed / fullSpeed) + addedTime, minimumTimeScale, 1);
        TimeScale = addedInstant ? target : Mathf.Lerp(TimeScale, target, easeSpeed * RealTime);
        addedTime = 0;
        addedInstant = false;

        Time.timeScale = GameManager.Instance.GamePaused ? 0 : TimeScale;
    }

    // Adds to the next update's TimeScale; an instant addition is not eased in.
    public static void AddTimeFromMotion(float amount, bool instant) {
        addedTime += amount;
        addedInstant |= instant;
    }
}
