/*
 * Moves this object by its transform toward the Player-tagged object and turns its body toward the
 * player every frame. The approach stops within a random stopDistance, but nearby colliders on
 * enemyLayerMask keep pushing it apart. If Start cannot find the player, the component disables
 * itself; Update and the gizmos wait for initialized.
 */
using UnityEngine;

public class FlyingEnemy : MonoBehaviour
{
    [Header("Настройки полёта")]
    public Transform player;
    public float speed = 5f;
    [Header("Остановка")]
    public float minStopDist = 3f;
    public float maxStopDist = 10f;

    [Header("Анти-кучкование (Separation)")]
    public float separationRadius = 4f;
    public float separationForce = 3f;
    public LayerMask enemyLayerMask = -1;

    /// <summary>
    /// Chosen once per enemy in Start, between minStopDist and maxStopDist, so a group spreads out
    /// at different ranges.
    /// </summary>
    private float stopDistance;
    private bool initialized = false;
    private bool isMagnetEffect = false;

    void Start()
    {
        // Авто-поиск игрока, если не назначен
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null) player = playerObj.transform;
            else
            {
                Debug.LogError("Игрок не найден! Тег 'Player' обязателен.");
                enabled = false;
                return;
            }
        }

        // Случайная дистанция остановки для разнообразия
        stopDistance = Random.Range(minStopDist, maxStopDist);
        initialized = true;
    }

    void Update()
    {
        // Защита: работает только после инициализации и наличия игрока
        if (!initialized || player == null) return;

        float currentDistToPlayer = Vector3.Distance(transform.position, player.position);

        // === ЛОГИКА ДВИЖЕНИЯ ===
        Vector3 targetDir = (player.position - transform.position).normalized * speed;

        // === ЛОГИКА РАЗДЕЛЕНИЯ ===
        Vector3 separationForceVector = Vector3.zero;
        Collider[] nearbyEnemies = Physics.OverlapSphere(transform.position, separationRadius, enemyLayerMask);
        int neighborCount = 0;
        foreach (Collider col in nearbyEnemies)
        {
            if (col.transform == transform) continue;
            Vector3 diff = transform.position - col.transform.position;
            float neighborDist = diff.magnitude;
            if (neighborDist < separationRadius && neighborDist > 0.1f)
            {
                // Nearer neighbours push harder: with a radius of 4, a neighbour at distance 1
                // weighs 0.75 and one at distance 3 weighs 0.25.
                separationForceVector += diff.normalized * (1f - (neighborDist / separationRadius));
                neighborCount++;
            }
        }
        // Normalizing makes the push exactly separationForce in size, however many neighbours
        // there are, as long as their pushes do not cancel out.
        if (neighborCount > 0) separationForceVector = separationForceVector.normalized * separationForce;

        // === ПРИМЕНЕНИЕ СИЛ ===
        if (currentDistToPlayer <= stopDistance)
        {
            // Inside stopDistance the enemy only drifts apart from others and stops closing in.
            targetDir = separationForceVector; // Только отталкивание
        }
        else
        {
            // A chase of speed 5 plus a push of 3 can reach 8; the cap below cuts it back to 5.
            targetDir += separationForceVector; // Преследование + отталкивание
        }

        // Ограничиваем итоговую скорость
        if (targetDir.magnitude > speed) targetDir = targetDir.normalized * speed;

        // Двигаем врага
        transform.position += targetDir * Time.deltaTime;

        // Поворачиваем ТЕЛО врага к игроку (всегда)
        Quaternion targetBodyRot = Quaternion.LookRotation((player.position - transform.position).normalized);
        // Slerp with 10*deltaTime turns about 0.17 of the remaining angle per frame at 60 fps.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetBodyRot, Time.deltaTime * 10f);
    }

    void OnDrawGizmosSelected()
    {
        // stopDistance exists only after Start, so nothing is drawn before play.
        if (!initialized) return;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, stopDistance);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, separationRadius);
    }
}
