/*
 * Turns this object toward currentTarget, which is set through SetTarget or the inspector. While a
 * target exists it fires bullets every fireRate seconds and, when hasRocket is on, rockets every
 * fireRateRocket seconds on a separate timer. Aiming and firing both run in LateUpdate, and shots
 * do not wait for the barrel to line up. Start resolves firePoint and audioSource before any
 * firing.
 */
using UnityEngine;

public class CannonAimNearestEnemy : MonoBehaviour
{
    [Header("Настройки поиска")]
    public LayerMask enemyLayerMask = -1;
    public float detectionRadius = 50f;

    [Header("Поворот")]
    public float rotationSpeed = 8f;
    public bool useParentUp = true;

    public GameObject projectilePrefab;
    public Transform firePoint;
    [Header("Пули")]
    public float damage = 25f;
    public float fireRate = 0.3f;

    [Header("Ракеты")]
    public bool hasRocket = false;
    public GameObject rocketPrefab;
    public float damageRocket = 25f;
    public float fireRateRocket = 0.3f;

    [Header("Эффекты — Пули")]
    public ParticleSystem muzzleFlash;
    public AudioClip shootSoundBullet; // ← Звук выстрела пули

    [Header("Эффекты — Ракеты")]
    public AudioClip shootSoundRocket; // ← Звук выстрела ракеты
    [Tooltip("Вспышка при запуске ракеты (можно другую, более мощную)")]
    public ParticleSystem muzzleFlashRocket; // ← Вспышка для ракет

    [Header("Звук")]
    public AudioSource audioSource; // ← Привяжи сюда AudioSource

    [Header("Дополнительно")]
    public bool debugMode = true;

    public Transform currentTarget;
    private Transform parentTransform;
    /// <summary>
    /// Holds the Time.time of the last bullet; because it starts at 0, the first bullet waits until
    /// Time.time reaches fireRate.
    /// </summary>
    private float lastFireTime;
    private float lastFireTimeRocket;

    void Start()
    {
        parentTransform = transform.parent;
        if (parentTransform == null)
        {
            Debug.LogWarning($"Пушка {gameObject.name} без родителя! Наведение может сломаться.");
        }

        if (firePoint == null)
        {
            // Transform.Find searches only direct children; if no such child exists, shots leave
            // from the cannon's own transform.
            firePoint = transform.Find("FirePoint");
            if (firePoint == null)
            {
                firePoint = transform;
            }
        }

        // Автоматически находим AudioSource, если не назначен вручную
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                // Adds an AudioSource when none exists, so shot sounds have a source to play on.
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        audioSource.playOnAwake = false;
        // A full 3D blend makes the shot volume fall off with distance from the listener.
        audioSource.spatialBlend = 1f; // 3D звук
    }

    void LateUpdate()
    {
        // Поворот к цели
        if (currentTarget != null)
        {
            Vector3 targetDirection = (currentTarget.position - transform.position).normalized;
            // With useParentUp on, the barrel rolls with a tilted parent instead of staying level
            // with world up.
            Vector3 referenceUp = (useParentUp && parentTransform != null) ? parentTransform.up : Vector3.up;
            Quaternion targetWorldRot = Quaternion.LookRotation(targetDirection, referenceUp);
            Quaternion parentRotation = parentTransform != null ? parentTransform.rotation : Quaternion.identity;
            // Removing the parent's rotation turns the world look rotation into a local one, so
            // the Slerp below works in the same space as localRotation.
            Quaternion targetLocalRot = Quaternion.Inverse(parentRotation) * targetWorldRot;
            // Each frame this covers the fraction rotationSpeed*deltaTime of the remaining angle,
            // which is about 0.13 for 8 at 60 fps, so the turn eases in; Slerp clamps the fraction
            // at 1.
            transform.localRotation = Quaternion.Slerp(
                transform.localRotation,
                targetLocalRot,
                rotationSpeed * Time.deltaTime
            );

            if (debugMode) Debug.DrawLine(transform.position, currentTarget.position, Color.red);
        }

        // Стрельба - пули
        if (currentTarget != null && Time.time >= lastFireTime + fireRate)
        {
            ShootWithBullet();
        }

        // Стрельба - ракеты
        if (hasRocket == true && currentTarget != null && Time.time >= lastFireTimeRocket + fireRateRocket)
        {
            ShootWithRocket();
        }
    }

    public void SetTarget(Transform target)
    {
        currentTarget = target;
    }

    // === ПУЛИ ===
    void ShootWithBullet()
    {
        lastFireTime = Time.time;
        GameObject projectile = Instantiate(projectilePrefab, firePoint.position, firePoint.rotation);
        Bullet projectileScript = projectile.GetComponent<Bullet>();
        if (projectileScript != null)
        {
            // The float damage is truncated here: 25.9 becomes 25.
            projectileScript.Initialize((int)damage);
        }

        // Эффект вспышки
        if (muzzleFlash != null) muzzleFlash.Play();

        // Звук выстрела пули
        if (shootSoundBullet != null && audioSource != null)
        {
            audioSource.PlayOneShot(shootSoundBullet, 0.7f); // 70% громкости
        }
    }

    // === РАКЕТЫ ===
    void ShootWithRocket()
    {
        lastFireTimeRocket = Time.time;
        GameObject rocket = Instantiate(rocketPrefab, firePoint.position, firePoint.rotation);

        // Эффект вспышки ракеты (если есть специальная, иначе — обычная)
        if (muzzleFlashRocket != null)
        {
            muzzleFlashRocket.Play();
        }
        else if (muzzleFlash != null)
        {
            muzzleFlash.Play(); // Fallback — та же вспышка
        }

        // Звук выстрела ракеты
        if (shootSoundRocket != null && audioSource != null)
        {
            audioSource.PlayOneShot(shootSoundRocket, 0.9f); // Громче для ракет (90%)
        }
        // Если звук ракеты не задан — используем звук пули (fallback)
        else if (shootSoundBullet != null && audioSource != null)
        {
            audioSource.PlayOneShot(shootSoundBullet, 0.8f);
        }
    }
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
