/*
 * Launches a projectile forward once in Start and raycasts lenghtRayCast ahead every frame. The
 * first collider hit ends the bullet: an Enemy- or Player-tagged target takes damage, hitEffect is
 * spawned and the bullet is destroyed. If nothing is hit, the bullet dies after lifetime seconds.
 * Shooters call Initialize right after Instantiate to set the damage.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    [Header("Settings")]
    public float speed = 20f;
    public float lifetime = 3f;
    public float lenghtRayCast;
    /// <summary>
    /// Stays 0 unless Initialize is called.
    /// </summary>
    private int damage;

    [Header("Effects")]
    public GameObject hitEffect; // Optional

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Give velocity in forward direction (adjust if turret points differently)
        rb.linearVelocity = transform.forward * speed;

        // Cleanup
        Destroy(gameObject, lifetime);
    }

    /// <summary>
    /// Initialize the bullet with damage from the turret.
    /// </summary>
    public void Initialize(int bulletDamage)
    {
        damage = bulletDamage;
    }

    void Update()
    {
        //ПРОВЕРКА ЛУЧЕЙ
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, lenghtRayCast))
        {
                       // ВРАГ
            if (hit.collider.CompareTag("Enemy"))
            {
                HealthEnemy enemyHealth = hit.collider.GetComponent<HealthEnemy>();
                if (enemyHealth != null)
                {
                    // РАНДОМИЗАЦИЯ ДАМАГА
                    int randomDamage = Mathf.RoundToInt(damage * Random.Range(0.75f, 1.25f));
                    // Keeps a hit worth at least one point, even when damage is 0 or rounds down
                    // to 0.
                    randomDamage = Mathf.Max(randomDamage, 1); // Минимум 1 урон

                    enemyHealth.TakeDamage(randomDamage);
                    DamagePopup.Create(this.transform.position, randomDamage);
                }
            }

            //ИГРОК
            if (hit.collider.CompareTag("Player"))
            {
                HealthPlayer playerHealth = hit.collider.transform.GetComponent<HealthPlayer>();
                if (playerHealth != null)
                {
                    // Players take the unscaled damage.
                    playerHealth.TakeDamage(damage);
                }
            }

            if (hitEffect != null)
            {
                Instantiate(hitEffect, transform.position, Quaternion.identity);
            }
            // Any hit ends the bullet here, whether the collider is tagged or not.
            Destroy(gameObject);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * lenghtRayCast);
    }

}
