/*
 * Each physics step, pushes a Rigidbody toward the PlayerSpinController object with a constant
 * force. It also pushes the body away from every other collider on enemyLayer within
 * separationRadius, then clamps its speed to maxSpeed.
 */
using UnityEngine;

public class EnemyPhysicsAI : MonoBehaviour
{
    [Header("Movement")]
    public float maxSpeed = 8f;
    public LayerMask enemyLayer = 1 << 6; // Слой врагов

    [Header("AI")]
    public float seekForce = 5f;
    public float separationForce = 3f;
    public float separationRadius = 2f;

    private Rigidbody rb;
    private Transform player;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Requires a PlayerSpinController in the scene when Start runs.
        player = FindObjectOfType<PlayerSpinController>().transform;

        rb.linearDamping = 1f;
    }

    void FixedUpdate()
    {
        if (player == null) return;

        // Движение к игроку
        Vector3 seekDirection = (player.position - transform.position).normalized;
        rb.AddForce(seekDirection * seekForce);

        // Separation от других врагов
        Collider[] neighbors = Physics.OverlapSphere(transform.position, separationRadius, enemyLayer);
        foreach (Collider neighbor in neighbors)
        {
            if (neighbor.transform != transform)
            {
                Vector3 away = (transform.position - neighbor.transform.position).normalized;
                // Each neighbour adds the full separationForce, whatever its distance.
                rb.AddForce(away * separationForce);
            }
        }

        // Ограничение скорости
        if (rb.linearVelocity.magnitude > maxSpeed)
        {
            // With the default maxSpeed, a velocity of 12 becomes 8 in the same direction.
            rb.linearVelocity = rb.linearVelocity.normalized * maxSpeed;
        }
    }
}
