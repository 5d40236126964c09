using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Microlight.MicroBar;

public class UpgradeManager : MonoBehaviour
{
    // Reference for easy access from other scripts
    public static UpgradeManager Instance { get; private set; }
    
    public FlyCamera playerController;
    public TurretManager turretManager;
    public HealthPlayer playerHealth;

    [Header("UI")]
    public TMP_Text statsText; // For displaying all current stats
    public MicroBar xpMicroBar;
    public TMP_Text levelText;
    public GameObject upgradePanel;
    public Button[] upgradeButtons;

    [Header("Data")]
    public int level = 1;
    public int xp = 0;
    public int xpToNext = 100;    // Store XP required for next level in variable  
    
    // Upgrade data by upgrade type
    private Dictionary<int, UpgradeData> upgradeLevels = new Dictionary<int, UpgradeData>();
    // UpgradeData stores only numerical values (int/float).
    [System.Serializable]
    public class UpgradeData
    {
        public int level;           // Current level (how many times upgraded). 0 = none.
        public float currentValue;  // Current value (e.g. damage = 25, health = 200)
        public float baseValue;     // Base value for reference
        public float multiplier = 1f; // Multiplier (e.g. 1.1 for fire rate)
        public int maxLevel = 20;     // Maximum for this upgrade
    }

    // State
    private bool isPaused;
    private float appliedFireRateMultiplier = 1f; // Fire rate multiplier the cannons already have
    
    // Key prefix for saving
    private const string PREFS_PREFIX = "Upgrade_";

    /// <summary>
    /// Defaults are set before loading so they act as fallbacks for keys not saved yet.
    /// upgradePanel and xpMicroBar must be assigned.
    /// </summary>
    private void Awake()
    {
        SetupSingleton();
        upgradePanel.SetActive(false);
        
        // Initialize bar: set max to passed value, and start from zero
        xpMicroBar.Initialize(xpToNext); 
        xpMicroBar.UpdateBar(0); 
        
        // Initialize all upgrades with their limits
        InitializeUpgradeData();
        
        // Load saved progress
        LoadUpgrades();
    }

    private void Start()
    {
        // Apply all upgrades after respawn/start
        ApplyAllUpgradesAfterRespawn();
        UpdateUI();
    }
    
    /// <summary>
    /// Keys 0 to 7 are the upgrade types that button indices, saving and the stats text all rely
    /// on. Cannon count starts at level 1 for the cannon already active, so 8 choices reach its max
    /// of 9. Fire rate keeps its state in multiplier, not currentValue.
    /// </summary>
    private void InitializeUpgradeData()
    {
        // 0: Damage (base 25, max 4 upgrades)
        upgradeLevels[0] = new UpgradeData { level = 0, baseValue = 25f, currentValue = 25f, maxLevel = 4 };
        // 1: Cannon Count (start 1, max 9 upgrades)
        upgradeLevels[1] = new UpgradeData { level = 1, currentValue = 1f, maxLevel = 9 };
        // 2: Range (base 50, max 4 upgrades)
        upgradeLevels[2] = new UpgradeData { level = 0, baseValue = 50f, currentValue = 50f, maxLevel = 4 };
        // 3: Fire Rate (base 1.0, max 20 upgrades)
        upgradeLevels[3] = new UpgradeData { level = 0, baseValue = 1f, multiplier = 1f, maxLevel = 20 };
        // 4: Max Health (base 100, max 15 upgrades)
        upgradeLevels[4] = new UpgradeData { level = 0, baseValue = 100f, currentValue = 100f, maxLevel = 15 };
        // 5: Health Regen (start 0, max 15 upgrades)
        upgradeLevels[5] = new UpgradeData { level = 0, baseValue = 0f, currentValue = 0f, maxLevel = 15 };
        // 6: Speed (base 50, max 20 upgrades)
        upgradeLevels[6] = new UpgradeData { level = 0, baseValue = 50f, currentValue = 50f, maxLevel = 20 };
        // 7: Rocket (unlock, max 1 upgrade)
        upgradeLevels[7] = new UpgradeData { level = 0, maxLevel = 1 };
    }

    private void SetupSingleton()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void ShowUpgradeScreen()
    {
        // Does nothing while the death screen is shown; otherwise scaled time stops until an
        // upgrade is chosen. Repeated calls reopen the same panel.
        if(!playerHealth.deathScreen.gameObject.activeSelf){
        Time.timeScale = 0;
        isPaused = true;
        upgradePanel.SetActive(true);
        UpdateAllUpgradeButtons();

        if (playerController != null)
            playerController.PauseGameAndUnlockCursor();
        }
    }

    private void HideUpgradeScreen()
    {
        Time.timeScale = 1f;
        isPaused = false;
        upgradePanel.SetActive(false);
        
        if (playerController != null)
            playerController.ResumeGameAndLockCursor();
    }

    private void UpdateAllUpgradeButtons()
    {
        // Button index i maps to upgrade type i; buttons beyond the defined types are hidden.
        for (int i = 0; i < upgradeButtons.Length; i++)
        {
            Button btn = upgradeButtons[i];
            TMP_Text buttonText = btn.GetComponentInChildren<TMP_Text>();
            Image btnImage = btn.GetComponent<Image>();

            // Check if upgrade exists in our dictionary.
            if (!upgradeLevels.TryGetValue(i, out UpgradeData data))
            {
                // Hide extra buttons that don't have upgrades defined
                btn.gameObject.SetActive(false);
                continue;
            }

            // Get name and description
            string upgradeName = GetUpgradeName(i);
            string desc = GetUpgradeDesc(i, data);
            
            // Format with tag
            if (buttonText != null)
            {
                buttonText.text = $"<b>{upgradeName}</b>\n{desc}";
            }

            // Check all button states for disabling:
            // 1. Already at maximum upgrades
            bool atMaxLevel = data.level >= data.maxLevel;
            // 2. Restriction by player level (only for Rocket = type 7)
            bool restrictedByLevel = (i == 7 && level < 3);
            
            // Check both states
            bool canUpgrade = !atMaxLevel && !restrictedByLevel;
            // The level-3 rocket gate exists only in the button state; SelectUpgrade does not
            // check the player level.
            btn.interactable = canUpgrade;

            if (btnImage != null)
            {
                // Gray if can't upgrade
                if (atMaxLevel || restrictedByLevel)
                {
                    btnImage.color = new Color(0.5f, 0.5f, 0.5f, 0.7f);
                }
                else
                {
                    btnImage.color = Color.white;
                }
            }
            
            // Special message for Rocket
            if (restrictedByLevel && i == 7)
            {
                if (buttonText != null)
                {
                    buttonText.text = $"<b>Ракеты</b>\n<color=red>Доступно с УР. 3</color>";
                }
            }

            // Add listener (use capture to keep index)
            btn.onClick.RemoveAllListeners();
            // A copy of i is made on each pass, because a lambda capturing the for-loop variable
            // itself would see its final value.
            int capturedType = i; 
            btn.onClick.AddListener(() => SelectUpgrade(capturedType));
        }
    }
    
    // Get upgrade name
    private string GetUpgradeName(int type)
    {
        switch (type)
        {
            case 0: return "Урон";
            case 1: return "Количество пушек";
            case 2: return "Дальность";
            case 3: return "Скорострельность";
            case 4: return "Макс. здоровье";
            case 5: return "Регенерация";
            case 6: return "Скорость движения";
            case 7: return "Ракеты";
            default: return "Неизвестно";
        }
    }

    // Get upgrade description.
    private string GetUpgradeDesc(int type, UpgradeData data)
    {
        // Calculate next level number (level + 1)
        int nextLevel = data.level + 1;
        
        if (data.level >= data.maxLevel) 
        {
            return "МАКСИМУМ";
        }

        string greenTag = "<color=#00FF00>";
        string yellowTag = "<color=yellow>";
        string endTag = "</color>";
        
        switch (type)
        {
            case 0: // Damage
                // The preview amounts (+25, +100, ×1.1, +5, ×1.2) must stay in step with
                // ApplyUpgrade.
                return $"Урон: {data.currentValue:F0} → {greenTag}{data.currentValue + 25:F0}{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 1: // Cannon Count
                return $"Пушки: {(int)data.currentValue} → {greenTag}{(int)data.currentValue + 1}{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 2: // Range
                return $"Дальность: {data.currentValue:F0} → {greenTag}{data.currentValue + 100:F0}{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 3: // Fire Rate
                return $"Скорострельность: {data.multiplier:F2}x → {greenTag}{data.multiplier * 1.1f:F2}x{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 4: // Health
                return $"Макс. здоровье: {data.currentValue:F0} → {greenTag}{data.currentValue + 100:F0}{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 5: // Regen
                return $"Регенерация: {data.currentValue:F1} → {greenTag}{data.currentValue + 5:F1}/сек{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 6: // Speed
                return $"Скорость: {data.currentValue:F1} → {greenTag}{data.currentValue * 1.2f:F1}{endTag} {yellowTag}УР. {nextLevel}{endTag}";
            case 7: // Rocket
                return data.level == 0 ? $"<color=orange>Разблокировать ракеты</color> {yellowTag}УР. 1{endTag}" : "<color=gray>МАКСИМУМ</color>";
            default:
                return "???";
        }
    }

    private void SelectUpgrade(int type)
    {
        if (!upgradeLevels.TryGetValue(type, out UpgradeData data)) return;
        if (data.level >= data.maxLevel) return; // Max reached

        ApplyUpgrade(type);
        HideUpgradeScreen();
    }

    private void ApplyUpgrade(int type)
    {
        if (!upgradeLevels.TryGetValue(type, out UpgradeData data)) return;

        var cannons = GetAllCannons();

        switch (type)
        {
            case 0: // Damage
                data.currentValue += 25f;
                foreach (var c in cannons) c.damage = data.currentValue;
                break;
                
            case 1: // Cannon Count
                // The level rises even when no disabled turret is left, but currentValue counts
                // only cannons actually switched on.
                if (data.currentValue < turretManager.turrets.Count)
                {
                    // Enable next disabled cannon
                    for (int i = 0; i < turretManager.turrets.Count; i++)
                    {
                        if (!turretManager.turrets[i].gameObject.activeSelf)
                        {
                            turretManager.turrets[i].gameObject.SetActive(true);
                            data.currentValue++;
                            break;
                        }
                    }
                }
                break;
                
            case 2: // Range
                data.currentValue += 100f;
                foreach (var c in cannons) c.detectionRadius = data.currentValue;
                break;
                
            case 3: // Fire Rate (Lower is faster)
                // fireRate is divided by 1.1 while multiplier grows by 1.1: 1.0 becomes about
                // 0.909, and 20 levels give a multiplier near 6.73.
                data.multiplier *= 1.1f;
                foreach (var c in cannons) c.fireRate /= 1.1f; 
                appliedFireRateMultiplier = data.multiplier;
                break;
                
            case 4: // Max Health
                float oldMax = data.currentValue;
                data.currentValue += 100f;
                // Only call health upgrade, avoid double addition
                if (playerHealth != null)
                    playerHealth.UpgradeMaxHealth(data.currentValue - oldMax);
                break;
                
            case 5: // Health Regen
                // Regen receives the new total rate, whereas max health above receives only the
                // 100 just added.
                data.currentValue += 5f;
                if (playerHealth != null)
                    playerHealth.UpgradeRegen(data.currentValue);
                break;
                
            case 6: // Speed
                data.currentValue *= 1.2f;
                if (playerController != null) playerController.acceleration = data.currentValue;
                break;
            case 7: // Rocket - unlocks rocket for all cannons
                if (data.level == 0) // First activation only
                {
                    foreach (var c in cannons) c.hasRocket = true;
                }
                break;
        }

        data.level++;
        UpdateUI();
        
        // Save progress
        SaveUpgrades();
    }

    public static void AddXP(int amount)
    {
        if (Instance != null) Instance.InternalAddXP(amount);
    }

    private void InternalAddXP(int amount)
    {
        xp += amount;
        // Several levels can come from one award: at level 1 with 90 XP, adding 200 gives 290,
        // then 190 at level 2 (next 160), then 30 at level 3 (next 220).
        while (xp >= xpToNext)
        {
            xp -= xpToNext;
            level++;
            
            // Recalculate next level XP
            xpToNext = CalculateXpToNext(level);

            ShowUpgradeScreen();
        }
        
        UpdateUI();
        
        // Save player level
        SaveUpgrades();
    }

    /// <summary>
    /// Level 2 needs 160 XP and level 3 needs 220.
    /// </summary>
    private int CalculateXpToNext(int currentLevel)
    {
        // Formula: starts at 100, adds 60 each level
        return 100 + ((currentLevel - 1) * 60);
    }

    private void UpdateUI()
    {
        // Set new max without animation
        xpMicroBar.SetNewMaxHP(xpToNext, false);
        xpMicroBar.UpdateBar(xp);

        levelText.text = $"LVL {level}";
        
        // Update all stats
        if (statsText != null)
        {
            // Build stats string from upgrade data, not from cannon list
            string s = "";
            // Reads keys 0 to 7 directly, so all of them must exist from InitializeUpgradeData.
            s += $"Пушки: {(int)upgradeLevels[1].currentValue}\n";                           // Cannon count
            s += $"Урон: {upgradeLevels[0].currentValue:F0}\n";                              // Damage
            s += $"Дальность: {upgradeLevels[2].currentValue:F0}\n";                        // Range
            s += $"Скорострельность: {upgradeLevels[3].multiplier:F2}x\n";                 // Fire rate
            s += $"Макс. HP: {upgradeLevels[4].currentValue:F0}\n";                          // Max Health
            s += $"Реген: {upgradeLevels[5].currentValue:F1}/сек\n";                       // Health regen
            s += $"Скорость: {upgradeLevels[6].currentValue:F1}\n";                           // Speed
            s += $"Ракеты: {(upgradeLevels[7].level > 0 ? "Да" : "Нет")}";                  // Rocket
            statsText.text = s;
        }
    }

    private CannonAimNearestEnemy[] GetAllCannons()
    {
        // Inactive cannons are included, so turrets enabled later already carry the current
        // damage, range and fire rate.
        return FindObjectsOfType<CannonAimNearestEnemy>(true);
    }

    // Get current player level (for spawn system)
    public static int GetCurrentLevel()
    {
        return Instance?.level ?? 1;
    }
    
    // Reset all progress (for editing or testing)
    public static void ResetProgress()
    {
        // Changes only the in-memory values and the UI; saved prefs and cannon values stay as they
        // are.
        if (Instance != null)
        {
            Instance.level = 1;
            Instance.xp = 0;
            Instance.xpToNext = 100;
            Instance.InitializeUpgradeData(); // Reset all upgrades
            Instance.UpdateUI();
        }
    }
    
    // Apply all upgrades after respawn (damage, cannon count, etc.)
    public void ApplyAllUpgradesAfterRespawn()
    {
        var cannons = GetAllCannons();
        if (cannons.Length == 0) 
        {
            Debug.LogWarning("Нет пушек для применения апгрейдов при респавне!");
            return;
        }

        // 1. Apply damage, range, fire rate to all cannons
        foreach (var pair in upgradeLevels)
        {
            int type = pair.Key;
            UpgradeData data = pair.Value;

            // Types 4 and 5 have no case here; max health and regen reach the player only through
            // ApplyUpgrade.
            switch (type)
            {
                case 0: // Damage
                    foreach (var c in cannons) c.damage = data.currentValue;
                    break;
                case 1: // Cannon Count
                    // Enable only required cannons
                    int count = (int)data.currentValue;
                    // The first count turrets in list order stay active and the rest are turned
                    // off.
                    for (int i = 0; i < turretManager.turrets.Count; i++)
                    {
                        bool shouldBeActive = i < count;
                        if (turretManager.turrets[i].gameObject.activeSelf != shouldBeActive)
                            turretManager.turrets[i].gameObject.SetActive(shouldBeActive);
                    }
                    break;
                case 2: // Range
                    foreach (var c in cannons) c.detectionRadius = data.currentValue;
                    break;
                case 3: // Fire Rate
                    // Rescales from what the cannons already have to the stored multiplier. At
                    // start the applied value is 1, so a loaded multiplier of 1.21 divides
                    // fireRate by 1.21, and a second call changes nothing. After a reset to 1 it
                    // multiplies by the old 1.21, which undoes the speed-up.
                    foreach (var c in cannons) c.fireRate *= appliedFireRateMultiplier / data.multiplier;
                    appliedFireRateMultiplier = data.multiplier;
                    break;
                case 6: // Speed
                    if (playerController != null)
                        playerController.acceleration = data.currentValue;
                    break;
                case 7: // Rocket
                    foreach (var c in cannons) c.hasRocket = data.level > 0;
                    break;
            }
        }
        
        // 2. Update UI
        UpdateUI();
        Debug.Log("Все апгрейды успешно применены после респавна!");
    }
    
    // ===== SAVE / LOAD SYSTEM =====
    
    // Save upgrades to PlayerPrefs
    public void SaveUpgrades()
    {
        // Save all upgrades
        foreach (var pair in upgradeLevels)
        {
            int type = pair.Key;
            UpgradeData data = pair.Value;
            
            // Keys take the form "Upgrade_3_Level", with one set for each type in upgradeLevels.
            PlayerPrefs.SetInt(PREFS_PREFIX + type.ToString() + "_Level", data.level);
            PlayerPrefs.SetFloat(PREFS_PREFIX + type.ToString() + "_CurrentValue", data.currentValue);
            PlayerPrefs.SetFloat(PREFS_PREFIX + type.ToString() + "_Multiplier", data.multiplier);
        }
        
        // Save player level
        PlayerPrefs.SetInt("Player_Level", level);
        PlayerPrefs.SetInt("Player_XP", xp);
        PlayerPrefs.SetInt("Player_XPToNext", xpToNext);
        
        PlayerPrefs.Save();
        Debug.Log("Апгрейды сохранены в PlayerPrefs");
    }
    
    // Load upgrades from PlayerPrefs
    private void LoadUpgrades()
    {
        // Load all upgrades
        foreach (var pair in upgradeLevels)
        {
            int type = pair.Key;
            UpgradeData data = pair.Value;
            
            data.level = PlayerPrefs.GetInt(PREFS_PREFIX + type.ToString() + "_Level", data.level);
            data.currentValue = PlayerPrefs.GetFloat(PREFS_PREFIX + type.ToString() + "_CurrentValue", data.currentValue);
            data.multiplier = PlayerPrefs.GetFloat(PREFS_PREFIX + type.ToString() + "_Multiplier", data.multiplier);
        }
        
        // Load player level
        level = PlayerPrefs.GetInt("Player_Level", level);
        xp = PlayerPrefs.GetInt("Player_XP", xp);
        xpToNext = PlayerPrefs.GetInt("Player_XPToNext", xpToNext);
        
        Debug.Log("Апгрейды загружены из PlayerPrefs");
    }
    
    // ===== FULL GAME RESET (New Game) =====
    
    // Complete reset of all data (level, upgrades)
    public static void FullGameReset()
    {
        if (Instance == null)
        {
            Debug.LogWarning("UpgradeManager не найден для сброса!");
            return;
        }
        
        // 1. Clear ALL saved data
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        
        // 2. Reset to initial values
        Instance.level = 1;
        Instance.xp = 0;
        Instance.xpToNext = 100; // Set starting 100
        Instance.InitializeUpgradeData();
        
        // 3. Apply base upgrades
        Instance.ApplyAllUpgradesAfterRespawn();
        
        // 4. Update UI
        Instance.UpdateUI();
        
        Debug.Log("ПОЛНЫЙ СБРОС ИГРЫ выполнен! Всё как в первый запуск.");
    }
}
