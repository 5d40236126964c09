/*
 * Flies an enemy straight at the player by moving its transform directly. It stops at a distance
 * picked at random for each enemy, and a separation push keeps it apart from nearby colliders on
 * the chosen layers. Start finds the player by tag and picks the stop distance; Update runs only
 * after that succeeds. On any collision it damages the player if the player was hit and spawns an
 * optional effect. It then deals 1000 damage to its own HealthEnemy, so its removal goes through
 * that component's death path.
 */
using UnityEngine;

public class FlyingEnemyTaran : MonoBehaviour
{
    [Header("Настройки полёта")]
    public float speed = 5f;
    public int damage;
    
    [Header("Остановка")]
    public float minStopDist = 3f;
    public float maxStopDist = 10f;
    
    [Header("Анти-кучкование (Separation)")]
    public float separationRadius = 4f;
    public float separationForce = 3f;
    /// <summary>
    /// The default of -1 sets every bit, so all layers are searched unless the mask is narrowed in
    /// the Inspector.
    /// </summary>
    public LayerMask enemyLayerMask = -1;
    
    public GameObject hitEffect;
    public Transform player;
    
    /// <summary>
    /// Chosen once in Start from the range minStopDist to maxStopDist; with 3 and 10 it might come
    /// out as 6.4, so enemies hover at different ranges instead of forming one ring.
    /// </summary>
    private float stopDistance;
    private bool initialized = false;
    private bool isMagnetEffect = false;

    void Start()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
            else
            {
                Debug.LogError("Игрок не найден! Тег 'Player' обязателен.");
                // Disabling the component stops Update, and initialized stays false.
                enabled = false;
                return;
            }
        }

        stopDistance = Random.Range(minStopDist, maxStopDist);
        initialized = true;
        
        Debug.Log($"Враг {gameObject.name} цель: остановка на {stopDistance:F1} + анти-кучкование.");
    }

    void Update()
    {
        if (!initialized || player == null) return;

        // РАССТОЯНИЕ до игрока
        float distanceToPlayer = Vector3.Distance(transform.position, player.position);     
        Vector3 velocity = (player.position - transform.position).normalized * speed;

        // СИЛА ОТТАЛКИВАНИЯ от других врагов
        Vector3 separation = Vector3.zero;
        int neighborCount = 0;
        // Also returns this enemy's own collider when that collider is on the mask, which is why
        // the self check below is needed.
        Collider[] nearbyEnemies = Physics.OverlapSphere(transform.position, separationRadius, enemyLayerMask);
        foreach (Collider enemy in nearbyEnemies)
        {
            if (enemy.transform == transform) continue;
            Vector3 awayDirection = (transform.position - enemy.transform.position);
            float distance = awayDirection.magnitude;
            // The 0.1 floor skips neighbours at almost the same position, where the away direction
            // would have nearly zero length.
            if (distance < separationRadius && distance > 0.1f)
            {
                // The weight falls linearly with distance: with a radius of 4, a neighbour at 1
                // adds 0.75 and a neighbour at 3 adds 0.25.
                separation += awayDirection.normalized * (1f - distance / separationRadius);
                neighborCount++;
            }
        }
        if (neighborCount > 0)
        {
            // Normalizing gives the push a length of exactly separationForce, however many
            // neighbours contributed.
            separation = separation.normalized * separationForce;
        }
        // Inside the stop distance only the separation push remains, so the enemy holds its place
        // unless it is crowded.
        if (distanceToPlayer <= stopDistance)
        {
            velocity = separation;
        }
        else
        {
            velocity += separation;
        }
        // Keeps chase plus separation from going over speed; a speed of 5 plus a perpendicular
        // push of 3 gives about 5.83, which is scaled back to 5.
        if (velocity.magnitude > speed)
        {
            velocity = velocity.normalized * speed;
        }
        transform.position += velocity * Time.deltaTime;
        Quaternion targetRotation = Quaternion.LookRotation((player.position - transform.position).normalized);
        // Slerp with deltaTime times 10 turns the enemy gradually toward the player instead of
        // snapping to face it.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 10f);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("Player"))
        {
            HealthPlayer playerHealth = collision.transform.GetComponent<HealthPlayer>();
            if (playerHealth != null)
            {
                playerHealth.TakeDamage(damage);
            }
        }

        if (hitEffect != null)
        {
            Instantiate(hitEffect, transform.position, Quaternion.identity);
        }
        
        Debug.Log("Враг ударился об игрока и исчез!");
        // This runs on every collision, not only with the player, so any contact removes this
        // enemy through HealthEnemy's death handling.
        GetComponent<HealthEnemy>().TakeDamage(1000);
    }

    void OnDrawGizmosSelected()
    {
        // stopDistance is set only once Start has run, so these gizmos are skipped until then.
        if (!initialized) return;
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, stopDistance);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, separationRadius);
    }
}
