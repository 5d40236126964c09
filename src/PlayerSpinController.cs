/*
 * Drives the player's spin attack while the left mouse button is held. Each frame it reads the
 * button, speeds up the particle system, sets the character's maximum move speed, and eases the
 * particle scale toward attackScale. On release these go back to spinSpeed, a fixed speed of 10,
 * and the scale captured in Start. While spinning, FixedUpdate pulls rigidbodies on enemyLayer
 * inward and sideways into a vortex, and OnTriggerStay drains Health from enemy-layer colliders
 * touching the trigger. Colliders tagged XP that enter the trigger are destroyed.
 */
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerSpinController : MonoBehaviour
{
    [Header("Settings")]
    public float moveSpinSpeed = 10.0f;
    public float spinSpeed = 0.5f;
    public float scaleSpeed = 5f; 
    public float originalScale = 1f; 

    public float vortexStrength = 10f;   
    public float swirlStrength = 3f;     
    public LayerMask enemyLayer = 64;  
    
    [Header("Upgrades")]
    public float damagePerSec = 10.0f;
    public float spinSpeedAttack = 2.0f;
    /// <summary>
    /// Used both as the particle scale during the spin and as the radius of the vortex pull.
    /// </summary>
    public float attackScale = 2.0f;
    
    [SerializeField] private UpgradeManager upgradeManager;
    [SerializeField] private ParticleSystem ps;
    [SerializeField] private ExampleCharacterController exampleCharacterController;
    
    private bool isSpinning;
    private ParticleSystem.MainModule mainPs;
    private Transform particleTransform;
    private Vector3 currentScale;

    private void Start()
    {
        // Кэшируем ссылки
        mainPs = ps.main;
        particleTransform = ps.transform;
        currentScale = particleTransform.localScale;
        // Replaces the Inspector value with the actual x scale of the particle transform.
        originalScale = currentScale.x;
    }

    private void Update()
    {
        HandleInput();
        HandleSpin();
        HandleScale();
    }

    private void FixedUpdate()
    {
        if (!isSpinning) return;

        Collider[] nearbyEnemies = Physics.OverlapSphere(transform.position, attackScale, enemyLayer);

        foreach (var enemy in nearbyEnemies)
        {
            Rigidbody enemyRb = enemy.GetComponent<Rigidbody>();
            if (enemyRb == null) continue;

            Vector3 toCenter = transform.position - enemy.transform.position;
            float distance = toCenter.magnitude;

            // The pull is inversely proportional to distance: a strength of 10 gives a force of 5
            // at 2 units and 10 at 1 unit.
            enemyRb.AddForce(toCenter.normalized * (vortexStrength / distance));

            // The cross product with up gives a direction at right angles to both the pull and up,
            // which adds a sideways swirl around the player.
            Vector3 swirlDirection = Vector3.Cross(toCenter, transform.up).normalized;
            enemyRb.AddForce(swirlDirection * swirlStrength);
        }
    }

    private void HandleInput()
    {
        isSpinning = Mouse.current.leftButton.isPressed;
    }

    private void HandleSpin()
    {
        if (isSpinning)
        {
            mainPs.simulationSpeed = spinSpeedAttack;
            exampleCharacterController.MaxStableMoveSpeed = moveSpinSpeed;
        }
        else
        {
            mainPs.simulationSpeed = spinSpeed;
            exampleCharacterController.MaxStableMoveSpeed = 10;
        }
    }

    private void HandleScale()
    {
        float targetScale = isSpinning ? attackScale : originalScale;
        currentScale = Vector3.Lerp(currentScale, Vector3.one * targetScale, scaleSpeed * Time.deltaTime);
        particleTransform.localScale = currentScale;
    }

    private void OnTriggerStay(Collider other)
    {
        // Проверяем атаку и слой более эффективно
        if (isSpinning && (enemyLayer == (enemyLayer | (1 << other.gameObject.layer))))
        {
            // OR-ing in the collider's layer bit leaves the mask unchanged only if that bit was
            // already set, which is how the layer is tested. Multiplying by deltaTime spreads
            // damagePerSec over the calls, so 10 per second at 0.02 s is 0.2 per call.
            other.GetComponent<Health>().TakeDamage(damagePerSec * Time.deltaTime);
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("XP"))
        {
            Destroy(other.gameObject); 
        }
    }
}
