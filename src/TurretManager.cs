using UnityEngine;
using System.Collections.Generic;

public class TurretManager : MonoBehaviour
{
    [Header("Пушки")]
    public List<CannonAimNearestEnemy> turrets;

    [Header("Враги")]
    public LayerMask enemyLayerMask = ~0; // LayerMask для поиска врагов

    [Header("Оптимизация")]
    public float updateInterval = 0.2f; // Интервал пересчета (0.2с = 5 раз в секунду)
    public float maxTargetRange = 50f; // Максимальная дальность поиска целей
    
    private float nextUpdateTime = 0f;
    /// <summary>
    /// Rebuilt on every pass as enemy-to-turret pairs and cleared at the start of the next.
    /// </summary>
    private Dictionary<Transform, CannonAimNearestEnemy> assignedTargets = new Dictionary<Transform, CannonAimNearestEnemy>();

    void Start()
    {
        if (turrets == null || turrets.Count == 0)
        {
            if (turrets.Count == 0)
            {
                Debug.LogError("Нет пушек! Назначьте в TurretManager.");
                enabled = false;
                return;
            }
        }
        
        // Инициализация времени обновления
        nextUpdateTime = Time.time;
        Debug.Log($"TurretManager: {turrets.Count} пушек инициализировано.");
    }

    /// <summary>
    /// Uses scaled time, so targets are not reassigned while Time.timeScale is 0 during the upgrade
    /// screen.
    /// </summary>
    void Update()
    {
        // Проверяем, нужно ли обновлять
        if (Time.time < nextUpdateTime)
            return;
            
        // Обновляем время следующего обновления
        nextUpdateTime = Time.time + updateInterval;
        
        AssignTargets();
    }

    /// <summary>
    /// Greedy pass in list order: earlier turrets choose first, each enemy goes to at most one
    /// turret, and a turret with nothing inside its detectionRadius keeps a null target. Every
    /// collider on enemyLayerMask counts as an enemy.
    /// </summary>
    void AssignTargets()
    {
        // Получаем все коллайдеры в радиусе (быстрее, чем FindGameObjectsWithTag)
        Collider[] allColliders = Physics.OverlapSphere(transform.position, maxTargetRange, enemyLayerMask);
        
        // Собираем всех врагов
        List<Transform> allEnemies = new List<Transform>();
        foreach (Collider col in allColliders)
        {
            allEnemies.Add(col.transform);
        }

        // Сброс цели у всех пушек
        foreach (CannonAimNearestEnemy turret in turrets)
        {
            // Targets are cleared first so a turret whose enemy left range stops aiming at it.
            turret.SetTarget(null);
        }
        assignedTargets.Clear(); // Очищаем назначенные цели

        // Временный список свободных целей
        List<Transform> freeEnemies = new List<Transform>(allEnemies);

        foreach (CannonAimNearestEnemy turret in turrets)
        {
            Transform bestTarget = null;
            float minDistance = float.MaxValue;

            // Ищем ближайшую свободную цель для этой пушки
            for (int i = freeEnemies.Count - 1; i >= 0; i--)
            {
                Transform enemy = freeEnemies[i];
                float distance = Vector3.Distance(turret.transform.position, enemy.position);

                if (distance < minDistance && distance <= turret.detectionRadius)
                {
                    minDistance = distance;
                    bestTarget = enemy;
                }
            }

            // Если нашлась цель — назначаем
            if (bestTarget != null)
            {
                assignedTargets[bestTarget] = turret;
                turret.SetTarget(bestTarget);
                freeEnemies.Remove(bestTarget); // Убираем из свободных
            }
        }
    }
}
