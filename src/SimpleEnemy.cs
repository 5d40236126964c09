/*
 * Chases the object that has a PlayerSpinController by means of a NavMeshAgent, setting the
 * agent's speed once and pointing it at the player's current position every frame.
 */
using UnityEngine;
using UnityEngine.AI;

public class SimpleEnemy : MonoBehaviour
{
    [SerializeField] private float speed; 
    private NavMeshAgent agent;
    private Transform player;
    
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        agent.speed = speed;
        player = FindAnyObjectByType<PlayerSpinController>().transform;
    }
    
    void Update()
    {
        agent.SetDestination(player.position); 
    }
}
