/*
 * Fires projectiles along firePoint's orientation at random intervals while currentTarget is set,
 * and uses the Player-tagged object when no target is assigned. Each shot spawns projectilePrefab,
 * passes damage to its Bullet and plays shootSound. The delay before each shot is drawn anew
 * between minFireRate and maxFireRate.
 */
using UnityEngine;

public class EnemyGun : MonoBehaviour
{
    [Header("Скорострельность")]
    [Tooltip("Минимальная задержка между выстрелами (в секундах)")]
    public float minFireRate = 0.2f;
    [Tooltip("Максимальная задержка между выстрелами (в секундах)")]
    public float maxFireRate = 0.8f;
    public int damage;
    public GameObject projectilePrefab;
    public Transform firePoint;
    public Transform currentTarget;

    [Header("Звук стрельбы")]
    [Tooltip("AudioClip со звуком выстрела врага")]
    public AudioClip shootSound;
    [Range(0f, 1f)] public float shootVolume = 1.0f;
    public AudioSource audioSource;

    private float nextFireTime;

    void Start()
    {
        if (currentTarget == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) currentTarget = player.transform;
            else
            {
                Debug.LogError("Игрок не найден! Тег 'Player' обязателен.");
                // Returning here skips the audio setup, and Update then does nothing because
                // currentTarget stays null.
                return;
            }
        }

        // audioSource must be assigned in the inspector, because it is used here without a check.
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;
        // PlayOneShot also scales by the source volume, so a shootVolume of 0.5 plays shots at
        // 0.25.
        audioSource.volume = shootVolume;
        // Первый интервал
        nextFireTime = Time.time + Random.Range(minFireRate, maxFireRate);
    }

    void Update()
    {
        if (currentTarget == null) return;

        if (Time.time >= nextFireTime)
        {
            ShootWithBullet();
            // Следующий интервал со случайной задержкой
            nextFireTime = Time.time + Random.Range(minFireRate, maxFireRate);
        }
    }

    void ShootWithBullet()
    {
        if (projectilePrefab != null && firePoint != null)
        {
            GameObject projectile = Instantiate(projectilePrefab, firePoint.position, firePoint.rotation);
            Bullet projectileScript = projectile.GetComponent<Bullet>();
            if (projectileScript != null)
            {
                projectileScript.Initialize(damage);
            }

            // Звук выстрела
            if (shootSound != null && audioSource != null)
            {
                audioSource.PlayOneShot(shootSound, shootVolume);
            }
            else if (shootSound == null)
            {
                Debug.LogWarning($"Звук стрельбы (shootSound) не назначен на {gameObject.name}");
            }
        }
    }
}
