/*
 * Keeps a population of enemy prefabs in a ring around the player, sized by the player level from
 * UpgradeManager. Start finds the player, computes a target count per type, fills the scene at
 * once and then starts a coroutine that tops the population up one enemy at a time with short
 * random delays. Per-type currentCount and totalEnemiesAlive are shared by spawning, the death
 * callback and the HUD text, and they only go down through OnEnemyDied.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class SpawnManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, which then survives scene loads; any later copy destroys
    /// its own GameObject.
    /// </summary>
    public static SpawnManager instance;

    [System.Serializable]
    public class EnemyType
    {
        public string displayName;
        public GameObject prefab;
        [HideInInspector] public int currentCount;
        [HideInInspector] public int targetCount; // рассчитывается динамически
        
        // Настройки для баланса
        public int baseCountPerLevel = 4; // базовое количество врагов этого типа
        /// <summary>
        /// Relative weight for the random pick, not a percentage: weights 100 and 50 give odds of
        /// two to one. A type with 0 or less is left out of GetTotalTargetCount.
        /// </summary>
        public float spawnChance = 100f; // шанс спавна, по умолчанию 100 (все будут спавнить)
        
        public Color debugColor = Color.white;
    }

    [Header("Enemy Types")]
    public List<EnemyType> enemyTypes = new List<EnemyType>();

    [Header("Spawn Settings")]
    public float minSpawnRadius = 15f;
    public float maxSpawnRadius = 30f;
    public float spawnHeightOffset = 5f;
    public float heightVariance = 3f;

    [Header("Progression")]
    public float enemiesPerLevelIncrease = 1f; // +1 враг за +1 уровень игрока (линейное увеличение)
    public int maxEnemiesPerType = 15; // лимит 15 врагов каждого типа
    public int globalMaxEnemies = 50; // общий лимит врагов на сцене (для производительности)

    [Header("Spawning")]
    public float spawnIntervalMin = 0.3f;
    public float spawnIntervalMax = 0.8f;
    private bool isSpawning = true;
    
    private int totalEnemiesAlive = 0;
    private Coroutine spawnCoroutine;
    /// <summary>
    /// The level the targets were last computed for; it also sets the length of the coroutine's
    /// pause between checks.
    /// </summary>
    private int lastPlayerLevel = 1;

    [Header("UI")]
    public TMP_Text waveText;
    public Transform player; // ссылка на игрока — назначьте через инспектор или найдется автоматически

    private void Awake()
    {
        SetupSingleton();
    }

    private void SetupSingleton()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Находим игрока автоматически (если не назначен)
        SetupPlayerReference();
        
        // With no enemy types or no player found, the component disables itself before any spawn
        // or coroutine starts.
        if (enemyTypes.Count == 0 || player == null)
        {
            enabled = false;
            return;
        }

        lastPlayerLevel = 0; // force update
        UpdateTargetCountsBasedOnPlayerLevel();
        InitialSpawnAllEnemies(); // Спавним начальную орду сразу
        spawnCoroutine = StartCoroutine(SpawnManagerRoutine());
    }

    /// <summary>
    /// Enemies already tagged "Enemy" are destroyed, and all counters are zeroed before the scene
    /// is refilled, so the counts start from the new spawns only.
    /// </summary>
    public void InitialSpawnAllEnemies()
    {
        // Уничтожаем всех существующих врагов на сцене (если есть)
        GameObject[] existingEnemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject enemy in existingEnemies)
        {
            if (enemy != null)
                Destroy(enemy);
        }

        // Сбрасываем все счетчики спавна
        foreach (var type in enemyTypes)
        {
            type.currentCount = 0;
        }
        totalEnemiesAlive = 0;

        // Спавним всех врагов до целевого количества
        int totalTarget = Mathf.Min(GetTotalTargetCount(), globalMaxEnemies);
        Debug.Log($"[SpawnManager] Начальный спавн: цель {totalTarget} врагов (уровень игрока: {GetPlayerLevel()})");
        
        while (totalEnemiesAlive < totalTarget && isSpawning)
        {
            SpawnEnemy();
        }
        
        UpdateWaveText();
        Debug.Log($"[SpawnManager] Начальный спавн завершён: {totalEnemiesAlive} врагов на сцене");
    }

    private void SetupPlayerReference()
    {
        if (player != null) return;
        
        // Пробуем найти по тегу "Player"
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
            return;
        }

        // Пробуем найти FlyCamera
        FlyCamera flyCam = FindAnyObjectByType<FlyCamera>();
        if (flyCam != null)
        {
            player = flyCam.transform;
            return;
        }
    }

    /// <summary>
    /// Example: base 4, increase 1, level 6 gives 4 + 5 = 9; level 20 gives 23, which is clamped to
    /// 15. The lower clamp keeps each target at or above its base count.
    /// </summary>
    public void UpdateTargetCountsBasedOnPlayerLevel()
    {
        int playerLevel = GetPlayerLevel();

        // только при изменении уровня
        if (playerLevel == lastPlayerLevel)
            return;

        lastPlayerLevel = playerLevel;

        foreach (var type in enemyTypes)
        {
            // Types without a prefab keep their old targetCount, and SpawnEnemy never picks them.
            if (type.prefab == null) continue;

            // Формула: базовое количество + линейный рост
            int calculatedTarget = type.baseCountPerLevel + 
                Mathf.FloorToInt((playerLevel - 1) * enemiesPerLevelIncrease);
            
            // Лимит: не выше maxEnemiesPerType (15)
            calculatedTarget = Mathf.Clamp(calculatedTarget, type.baseCountPerLevel, maxEnemiesPerType);
            
            type.targetCount = calculatedTarget;
        }

        UpdateWaveText();
    }

    private int GetPlayerLevel()
    {
        // Берем текущий уровень из UpgradeManager
        return UpgradeManager.Instance != null ? UpgradeManager.GetCurrentLevel() : 1;
    }

    /// <summary>
    /// Each pass recomputes targets, spawns up to the target with a random delay after each enemy,
    /// then waits before checking again, so deaths are refilled gradually.
    /// </summary>
    private System.Collections.IEnumerator SpawnManagerRoutine()
    {
        while (isSpawning)
        {
            // обновляем target сразу при изменении уровня игрока
            UpdateTargetCountsBasedOnPlayerLevel();

            // спавним до target
            int totalTarget = Mathf.Min(GetTotalTargetCount(), globalMaxEnemies);

            // Спавним врагов по одному до целевого количества
            while (totalEnemiesAlive < totalTarget && isSpawning)
            {
                SpawnEnemy();
                // Минимальная задержка между спавнами для массового спавна
                float spawnInterval = Random.Range(spawnIntervalMin, spawnIntervalMax);
                yield return new WaitForSeconds(spawnInterval);
            }

            // Пауза перед следующей проверкой: от 3 сек до 1 сек с ростом уровня
            yield return new WaitForSeconds(Mathf.Lerp(3f, 1f, (lastPlayerLevel - 1) / 20f));
        }
    }

    /// <summary>
    /// May return without spawning when every type is at its target, so callers loop on
    /// totalEnemiesAlive rather than on call count.
    /// </summary>
    private void SpawnEnemy()
    {
        if (!isSpawning || player == null) return;

        EnemyType selectedType = SelectEnemyTypeByChance();
        if (selectedType == null || selectedType.prefab == null || selectedType.currentCount >= selectedType.targetCount)
            return;

        Vector3 spawnPos = GetRandomSpawnPosition();
        GameObject enemy = Instantiate(selectedType.prefab, spawnPos, Quaternion.identity);

        if (enemy == null) return;

        // The height difference is dropped so the enemy turns only around the vertical axis.
        // Rotation is skipped for a near-zero vector, which LookRotation cannot turn into a
        // direction.
        Vector3 lookDir = player.position - enemy.transform.position;
        lookDir.y = 0;
        if (lookDir.magnitude > 0.1f)
            enemy.transform.rotation = Quaternion.LookRotation(lookDir);

        selectedType.currentCount++;
        totalEnemiesAlive++;
        UpdateWaveText();
    }

    /// <summary>
    /// Builds a list of types still below their target, then picks one by weight. Example: weights
    /// 100 and 50 give a total of 150; r = 120 passes the first sum of 100 and stops at 150, the
    /// second type.
    /// </summary>
    private EnemyType SelectEnemyTypeByChance()
    {
        float totalWeight = 0f;
        List<EnemyType> available = new List<EnemyType>();

        foreach (var t in enemyTypes)
        {
            if (t.prefab != null && t.currentCount < t.targetCount)
            {
                totalWeight += t.spawnChance;
                available.Add(t);
            }
        }

        if (totalWeight <= 0 || available.Count == 0)
            return null;

        float r = Random.Range(0f, totalWeight);
        float sum = 0f;
        foreach (var t in available)
        {
            sum += t.spawnChance;
            if (r <= sum) return t;
        }
        // Reached only if float rounding leaves r above the final sum.
        return available[0];
    }

    /// <summary>
    /// Picks a random angle and a radius between min and max on the horizontal plane around the
    /// player. The height is relative to the player: an offset of 5 with variance 3 lands between 2
    /// and 8 units above.
    /// </summary>
    private Vector3 GetRandomSpawnPosition()
    {
        float radius = Random.Range(minSpawnRadius, maxSpawnRadius);
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        float height = spawnHeightOffset + Random.Range(-heightVariance, heightVariance);

        float x = Mathf.Cos(angle) * radius;
        float z = Mathf.Sin(angle) * radius;

        return player.position + new Vector3(x, height, z);
    }

    /// <summary>
    /// The type is found by comparing the enemy's name with the prefab name plus "(Clone)", the
    /// name Instantiate gives copies. A renamed enemy matches no type and is not counted off. After
    /// StopSpawning this does nothing.
    /// </summary>
    public void OnEnemyDied(GameObject enemy)
    {
        if (!isSpawning || enemy == null) return;

        foreach (var type in enemyTypes)
        {
            if (type.prefab != null && enemy.name == type.prefab.name + "(Clone)" && type.currentCount > 0)
            {
                type.currentCount--;
                // Max keeps the total from going below zero.
                totalEnemiesAlive = Mathf.Max(0, totalEnemiesAlive - 1);
                break;
            }
        }

        UpdateWaveText();
    }

    private void UpdateWaveText()
    {
        if (waveText == null) return;
        
        // The denominator is the uncapped sum of targets, so it can exceed globalMaxEnemies.
        waveText.text = $"LVL: {GetPlayerLevel()}\nActive: {totalEnemiesAlive}/{GetTotalTargetCount()}";
    }

    /// <summary>
    /// Sums the targets of every type with a positive weight, including types whose prefab is
    /// missing.
    /// </summary>
    private int GetTotalTargetCount()
    {
        int sum = 0;
        foreach (var t in enemyTypes)
        {
            if (t != null && t.spawnChance > 0f) sum += t.targetCount;
        }
        return sum;
    }

    /// <summary>
    /// Clearing isSpawning also stops the initial fill loop and SpawnEnemy, and makes OnEnemyDied
    /// ignore deaths; nothing in this class sets it back to true.
    /// </summary>
    public void StopSpawning()
    {
        isSpawning = false;
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }

    /// <summary>
    /// Red marks the inner spawn radius and green the outer one, both centred on the player.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (player == null) return;

        Gizmos.color = new Color(1, 0, 0, 0.3f);
        Gizmos.DrawWireSphere(player.position, minSpawnRadius);
        Gizmos.color = new Color(0, 1, 0, 0.3f);
        Gizmos.DrawWireSphere(player.position, maxSpawnRadius);
    }
}
