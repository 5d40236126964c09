/*
 * A rocket that, at spawn, picks the nearest collider with the target tag within searchRadius and
 * then steers toward it on each physics step, always flying at a fixed speed along the way it
 * faces. Once it is within missDistance and already moving away from the target, it drops the lock
 * and carries on straight. On any collision it deals randomized direct damage to an IDamageable.
 * Explode then deals half the base damage to tagged objects within explosionRadius and destroys
 * the rocket; if nothing is hit, the rocket destroys itself after lifeTime.
 */
using UnityEngine;

public class HomingMissile : MonoBehaviour
{
    [Header("Movement")]
    public float speed = 30f;
    public float turnSpeed = 5f;
    public float lifeTime = 10f;

    [Header("Targeting")]
    public string targetTag = "Enemy";
    public float searchRadius = 100f;
    public float missDistance = 3f;
    public float checkMissEvery = 0.1f;
    
    [Header("Damage")]
    public int damage = 50;
    public GameObject explosionPrefab;
    public float explosionRadius = 5f;

    private float missTimer = 0f;
    private Transform target;
    private Rigidbody rb;
    private bool hasTargetLocked = false;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // The scheduled Destroy ends the flight after lifeTime seconds if nothing is hit first.
        Destroy(gameObject, lifeTime);

        target = FindClosestTarget();
        if (target != null)
        {
            hasTargetLocked = true;
            Debug.Log("Ракета зафиксировала цель!");
        }
        else
        {
            Debug.Log("Ракета не нашла цель — летит прямо");
        }

        rb.AddForce(transform.forward * speed * 2f, ForceMode.Impulse);
    }

    void FixedUpdate()
    {
        if (hasTargetLocked && target != null)
        {
            Vector3 directionToTarget = target.position - transform.position;
            float distance = directionToTarget.magnitude;

            if (distance <= missDistance)
            {
                Vector3 flightDirection = rb.linearVelocity.normalized;
                float dotProduct = Vector3.Dot(flightDirection, directionToTarget.normalized);

                // A negative dot product means the velocity points away from the target, so the
                // rocket has passed it; flying along +Z with the target behind at -Z gives -1.
                if (dotProduct < 0f)
                {
                    Debug.Log($"ПРОМАХ! Ракета пролетела мимо на {distance:F1}м. Наведение отключено.");
                    hasTargetLocked = false;
                    target = null;
                    return;  
                }
            }

            Quaternion targetRotation = Quaternion.LookRotation(directionToTarget.normalized);
            // Slerp with turnSpeed times fixedDeltaTime turns the rocket gradually; at 5 and 0.02
            // s it covers about 10% of the remaining angle each step.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, turnSpeed * Time.fixedDeltaTime);

            // Velocity is overwritten each step, so the rocket moves at exactly speed along the
            // way it faces now.
            rb.linearVelocity = transform.forward * speed;
        }
        else
        {
            rb.linearVelocity = transform.forward * speed;
        }
    }

    Transform FindClosestTarget()
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, searchRadius);
        Transform closest = null;
        // OverlapSphere can return colliders whose transform lies beyond the radius; starting
        // minDistance at searchRadius drops those.
        float minDistance = searchRadius;

        foreach (var hit in hits)
        {
            if (hit.CompareTag(targetTag))
            {
                // Distance is measured to the collider's transform position, not to its surface.
                float dist = Vector3.Distance(transform.position, hit.transform.position);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    closest = hit.transform;
                }
            }
        }

        return closest;
    }

    void OnCollisionEnter(Collision collision)
    {
        IDamageable damageable = collision.gameObject.GetComponent<IDamageable>();

        if (damageable != null)
        {
            // The random factor runs from 0.75 to 1.25, so a base of 50 gives 38 to 62 after
            // rounding, and Max keeps the damage at 1 or more.
            int finalDamage = Mathf.RoundToInt(damage * Random.Range(0.75f, 1.25f));
            finalDamage = Mathf.Max(finalDamage, 1); 

            damageable.TakeDamage(finalDamage);
            Debug.Log($"Ракета нанесла {finalDamage} урона {collision.gameObject.name}");
            
            DamagePopup.Create(transform.position, finalDamage);
        }

        // The rocket explodes on every collision, whether or not the object it hit took damage.
        Explode();
    }

    void Explode()
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (var hit in hits)
        {
            if (hit.CompareTag(targetTag))
            {
                IDamageable damageable = hit.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    // The object hit directly also takes this splash if it has the tag and lies
                    // within the radius; integer division gives 25 for a damage of 50 and 24 for
                    // 49.
                    damageable.TakeDamage(damage / 2);  
                }
            }
        }

        if (explosionPrefab != null)
        {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }

        Destroy(gameObject);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, searchRadius);

        if (target != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, target.position);
        }

        if (hasTargetLocked)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, 1f);
        }
    }
}
