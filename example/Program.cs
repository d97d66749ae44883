// The start: loads the scene and runs the engine loop for 15 seconds, printing once a second.
public static class Program {
    public static void Main() {
        Scene scene = Scene.Build();
        scene.AddSpawners();
        for (int second = 1; second <= 15; second++) {
            scene.Play(1);
            System.Console.WriteLine($"{second} s: kills {scene.Game.TotalKills()}, live enemies {scene.Game.Enemies.Count}, " +
                $"enemy shots {scene.EnemyShots}, player's rounds {scene.PlayerPistol.CurrentCapacity}, " +
                $"TimeScale {TimeManager.TimeScale:F2}, Overdrive {scene.Game.Overdrive}");
        }
    }
}
