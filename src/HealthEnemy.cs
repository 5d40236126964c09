/*
 * Enemy health shown on an optional MicroBar, which is looked up among the children when none is
 * assigned. Each hit updates the bar. The hit that takes health to zero or below grants 10 XP
 * through UpgradeManager and calls Die. Die plays an effect, hides the bar, reports to
 * SpawnManager and destroys the object.
 */
using UnityEngine;
using Microlight.MicroBar;

public class HealthEnemy : MonoBehaviour, IDamageable
{
    [Header("Здоровье")]
    public float maxHealth = 100f;

    [Header("UI здоровья (MicroLight)")]
    [Tooltip("Ссылка на компонент MicroLight HealthBar, привязанный к этому врагу")]
    public MicroBar healthBar; 

    public GameObject deathEffectPrefab;

    private float currentHealth;

    void Start()
    {
        currentHealth = maxHealth;

        if (healthBar == null)
        {
            healthBar = GetComponentInChildren<MicroBar>();
        }

        if (healthBar != null)
        {
            // Initialize sets the bar's maximum before UpdateBar shows the starting value.
            healthBar.Initialize(maxHealth);
            healthBar.UpdateBar(currentHealth);
        }
    }

    public void TakeDamage(int damage)
    {
        // Damage after death is ignored, so XP and Die run only once even when several hits land
        // before the Destroy takes effect.
        if (currentHealth <= 0f) return;

        currentHealth -= damage;
        Debug.Log($"Враг {gameObject.name} получил {damage} урона. HP: {currentHealth}/{maxHealth}");

        if (healthBar != null)
        {
            healthBar.UpdateBar(currentHealth);
        }

        if (currentHealth <= 0f)
        {
            UpgradeManager.AddXP(10);
            Die();
        }
    }

    void Die()
    {
        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, transform.rotation);
        }

        if (healthBar != null)
        {
            healthBar.gameObject.SetActive(false);
        }

        SpawnManager.instance.OnEnemyDied(gameObject);
        Destroy(gameObject);
    }
}
