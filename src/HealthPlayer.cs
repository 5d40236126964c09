/*
 * Tracks the player's health, regeneration, hit feedback and the death-and-respawn cycle.
 * TakeDamage lowers health, restarts the regeneration delay, sends a Cinemachine impulse and
 * refreshes the UI; Update counts that delay down and regenerates once it runs out. Die saves
 * upgrades, turns off control and this GameObject, shows the death screen, and schedules a
 * countdown and a respawn. RespawnPlayer restores full health at a respawn point, reapplies
 * upgrades and has SpawnManager spawn the enemies again. UpgradeRegen and UpgradeMaxHealth are the
 * entry points for upgrade effects.
 */
using UnityEngine;
using Microlight.MicroBar;
using TMPro;
using Unity.Cinemachine;

public class HealthPlayer : MonoBehaviour, IDamageable
{
    [Header("Здоровье")]
    public float maxHealth = 100f;

    [Header("Регенерация")]
    public bool enableRegeneration = true;
    public float regenAmountPerSecond = 5f;
    public float regenDelayAfterDamage = 3f;
    public bool showRegenInUI = true;

    /// <summary>
    /// Serves both as the respawn delay in seconds and as the starting value of the countdown shown
    /// on screen.
    /// </summary>
    private float respawnDelay = 5f;

    [Header("UI")]
    public MicroBar healthMicroBar;
    public GameObject deathScreen;
    public TMP_Text respawnCountdownText;
    public TMP_Text healthText;
    public FlyCamera playerController;
    public GameObject deathEffectPrefab;

    [Header("Тряска камеры (Cinemachine Impulse)")]
    [Tooltip("Ссылка на Cinemachine Impulse Source (создай объект с этим компонентом)")]
    public CinemachineImpulseSource impulseSource;

    [Tooltip("Базовая сила тряски (множитель Amplitude)")]
    public float baseShakeStrength = 1f;

    [Tooltip("Сила тряски зависит от урона? (например, больше урон — сильнее тряска)")]
    public bool scaleWithDamage = true;

    private float currentHealth;
    /// <summary>
    /// Seconds left before regeneration may start again; every hit resets it to
    /// regenDelayAfterDamage.
    /// </summary>
    private float regenTimer = 0f;
    private float respawnTimer; 

    void Start()
    {
        currentHealth = maxHealth;

        if (healthMicroBar != null)
        {
            healthMicroBar.Initialize(maxHealth);
        }

        UpdateHealthUI();

        if (impulseSource == null)
        {
            Debug.LogError("Cinemachine Impulse Source не назначен в HealthPlayer!");
        }
    }

    void Update()
    {
        // Regeneration stops at zero health, so it never revives a dead player, and it stops at
        // full health, so the UI is not refreshed for nothing.
        if (enableRegeneration && currentHealth < maxHealth && currentHealth > 0)
        {
            if (regenTimer > 0f)
            {
                regenTimer -= Time.deltaTime;
            }
            else
            {
                // The amount depends on frame time: at 5 per second and a 0.02 s frame this adds
                // 0.1 HP, and the total is capped at maxHealth.
                float regenThisFrame = regenAmountPerSecond * Time.deltaTime;
                currentHealth = Mathf.Min(currentHealth + regenThisFrame, maxHealth);
                UpdateHealthUI();
            }
        }

        // GetKey is true on every frame the key is held, so the reset is called again each frame
        // while R stays down.
        if (Input.GetKey(KeyCode.R))
        {
            UpgradeManager.FullGameReset();
        }
    }

    public void TakeDamage(int damage)
    {
        // Hits are ignored while dead, so Die cannot run twice.
        if (currentHealth <= 0) return;

        currentHealth -= damage;
        Debug.Log($"Игрок получил {damage} урона. HP: {currentHealth:F1}/{maxHealth}");

        regenTimer = regenDelayAfterDamage;

        // === ТРЯСКА (Impulse) ===
        if (impulseSource != null)
        {
            float strength = baseShakeStrength;
            // With scaling on, a base of 1 and 30 damage give 1 + 30/20 = 2.5 as the impulse
            // strength; the float divisor keeps the fraction.
            if (scaleWithDamage)
            {
                // Сила тряски пропорциональна урону (можно настроить множитель)
                strength += damage / 20f;
            }

            // Генерируем импульс вдоль оси вперёд
            impulseSource.GenerateImpulseWithVelocity(Vector3.forward * strength);
        }

        UpdateHealthUI();

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        Debug.Log("Игрок умер!");

        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, transform.rotation);
        }

        if (UpgradeManager.Instance != null)
        {
            UpgradeManager.Instance.SaveUpgrades();
        }

        if (playerController != null)
        {
            playerController.enabled = false;
        }

        gameObject.SetActive(false);

        if (deathScreen != null)
        {
            deathScreen.SetActive(true);
        }

        // UpdateCountdown takes one off each call: starting from 5 it shows 4, 3, 2 and 1, and the
        // call that reaches 0 hides the text and stops the repeat.
        respawnTimer = respawnDelay;
        InvokeRepeating("UpdateCountdown", 0f, 1f);
        // The respawn is scheduled on its own timer, separately from the countdown calls.
        Invoke("RespawnPlayer", respawnDelay);
    }
    
    void UpdateCountdown()
    {
        respawnTimer -= 1f;
        
        if (respawnCountdownText != null)
        {
            if (respawnTimer > 0)
            {
                respawnCountdownText.text = $"Возрождение через {(int)respawnTimer}...";
                respawnCountdownText.gameObject.SetActive(true);
            }
            else
            {
                respawnCountdownText.gameObject.SetActive(false);
                CancelInvoke("UpdateCountdown");
            }
        }
    }

    void RespawnPlayer()
    {
        if (deathScreen != null)
        {
            deathScreen.SetActive(false);
        }

        if (respawnCountdownText != null)
        {
            respawnCountdownText.gameObject.SetActive(false);
        }
        // The repeat is cancelled here too, because UpdateCountdown cancels itself only when
        // respawnCountdownText is assigned.
        CancelInvoke("UpdateCountdown");

        currentHealth = maxHealth;
        UpdateHealthUI();

        // When no respawn point is found, this object's own transform is returned, so the
        // assignments below leave its position and rotation unchanged.
        Transform respawnPoint = GetRespawnPoint();
        transform.position = respawnPoint.position;
        transform.rotation = respawnPoint.rotation;

        // The position is set while the object is still inactive, and the object is then
        // reactivated at the new spot.
        gameObject.SetActive(true);

        if (playerController != null)
        {
            playerController.enabled = true;
        }

        if (UpgradeManager.Instance != null)
        {
            UpgradeManager.Instance.ApplyAllUpgradesAfterRespawn();
        }

        if (SpawnManager.instance != null)
        {
            SpawnManager.instance.InitialSpawnAllEnemies();  
        }
        
        Debug.Log("Игрок возродился! Апгрейды восстановлены.");
    }

    Transform GetRespawnPoint()
    {
        GameObject respawn = GameObject.FindGameObjectWithTag("RespawnPoint");
        if (respawn != null) return respawn.transform;

        // A second lookup by object name finds a respawn object that has no tag.
        respawn = GameObject.Find("RespawnPoint");
        if (respawn != null) return respawn.transform;

        Debug.LogWarning("Точка респавна не найдена! Используется fallback.");
        return transform;
    }

    public void UpgradeRegen(float newAmountPerSecond)
    {
        regenAmountPerSecond = newAmountPerSecond;
        Debug.Log($"Регенерация улучшена: {regenAmountPerSecond} HP/сек");
    }

    public void UpgradeMaxHealth(float bonus)
    {
        maxHealth += bonus;
        // Current health rises by the same bonus so the added capacity starts full; 80/100 with
        // +20 becomes 100/120.
        currentHealth += bonus;
        if (healthMicroBar != null)
        {
            // The bar's maximum is updated before UpdateHealthUI draws the current value against
            // it.
            healthMicroBar.SetNewMaxHP(maxHealth, false);
        }
        UpdateHealthUI();
        Debug.Log($"Макс. здоровье увеличено до {maxHealth}");
    }

    void UpdateHealthUI()
    {
        if (healthMicroBar != null)
        {
            healthMicroBar.UpdateBar(currentHealth);
        }

        if (healthText != null)
        {
            // Both values are truncated, so 99.9 shows as 99.
            healthText.text = $"{(int)currentHealth} / {(int)maxHealth}";
        }
    }
}
