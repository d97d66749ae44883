/*
 * Keeps a static pool of bullet instances and a list of the active ones. PoolBullets must run
 * first, since it stores the prefab used for growth; InstantiateBullet reuses the first inactive
 * instance or grows the pool, and registers it for FixedUpdate stepping. DestroyBullet unregisters
 * and deactivates, and being inactive is what marks an instance free again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletManager {
    private static readonly List<Bullet> bullets = new List<Bullet>();
    private static readonly List<Bullet> bulletPool = new List<Bullet>();
    private static GameObject bulletPrefab = null;

    public static void PoolBullets(GameObject prefab, int poolSize = 50) {
        // Clearing only drops references; instances made by an earlier call are not destroyed
        // here.
        bulletPool.Clear();
        bulletPrefab = prefab;
        Debug.Log(bulletPool.Count);

        for(int i = 0; i < poolSize; i++) {
            GameObject newBullet = MonoBehaviour.Instantiate(bulletPrefab);
            newBullet.name = "Bullet" + i;
            Bullet bullet = newBullet.GetComponent<Bullet>();
            bulletPool.Add(bullet);
            newBullet.SetActive(false);
        }
    }

	public static Bullet InstantiateBullet() {
        for(int i = 0; i < bulletPool.Count; i++) {
            if(!bulletPool[i].gameObject.activeInHierarchy) {
                bulletPool[i].gameObject.SetActive(true);
                RegisterBullet(bulletPool[i]);
                return bulletPool[i];
            }
        }

        // When every pooled bullet is active the pool grows; naming from the count before Add
        // continues the sequence, so a 50-bullet pool yields Bullet50.
        GameObject newBullet = MonoBehaviour.Instantiate(bulletPrefab);
        newBullet.name = "Bullet" + bulletPool.Count;
        Bullet bullet = newBullet.GetComponent<Bullet>();
        bulletPool.Add(bullet);
        RegisterBullet(bullet);
        return bullet;
    }

    public static void DestroyBullet(Bullet bullet) {
        UnregisterBullet(bullet);
        bullet.gameObject.SetActive(false);
    }

	public static void RegisterBullet(Bullet bullet) {
        if (!bullets.Contains(bullet))
            bullets.Add(bullet);
    }

	public static void UnregisterBullet(Bullet bullet) {
        if (bullets.Contains(bullet))
            bullets.Remove(bullet);
    }

	public static void FixedUpdate(float fixedDelta) {
        // The list is walked backwards, so a bullet removing itself during its own update makes no
        // other bullet miss its step.
        for(int i = bullets.Count - 1; i >= 0; i--) {
            // Unity's null check skips entries whose objects were destroyed.
            if(bullets[i])
                bullets[i].BulletUpdate(fixedDelta);
        }
    }
}
