/*
 * Keeps a field of particle-system clouds around the spawner using a fixed pool. Start creates
 * poolSize inactive copies. Every spawnInterval, Update activates one from the queue while fewer
 * than maxActiveClouds are out. Clouds farther than cullRadius are stopped, deactivated and queued
 * again. No clouds are created after Start, so poolSize caps how many can be active.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
    [Header("Spawn Settings")]
    public GameObject cloudPrefab;
    public float spawnRadius = 15f;
    public float cullRadius = 20f;
    public float spawnInterval = 2f;
    public int maxActiveClouds = 30;
    public int poolSize = 50;

    private Queue<GameObject> cloudPool = new Queue<GameObject>();
    private List<GameObject> activeClouds = new List<GameObject>();
    private float spawnTimer = 0f;

    void Start()
    {
        InitializePool();
    }

    void InitializePool()
    {
        for (int i = 0; i < poolSize; i++)
        {
            GameObject cloud = Instantiate(cloudPrefab);
            cloud.SetActive(false);
            cloudPool.Enqueue(cloud);
        }
    }

    void Update()
    {
        spawnTimer += Time.deltaTime;

        // The timer resets only after a spawn attempt; while the cap is reached it keeps growing,
        // so a cloud appears as soon as the count drops.
        if (spawnTimer >= spawnInterval && activeClouds.Count < maxActiveClouds)
        {
            SpawnCloud();
            spawnTimer = 0f;
        }

        CullDistantClouds();
    }

    void SpawnCloud()
    {
        // When the pool is empty nothing spawns, yet Update still resets the timer.
        if (cloudPool.Count == 0) return;

        // ДИАПАЗОН ВЫСОТЫ
        float minHeight = -50f;
        float maxHeight = 50f;


        Vector2 randomCircle = Random.insideUnitCircle * spawnRadius;
        float randomHeight = Random.Range(minHeight, maxHeight);
        // The horizontal offset lies in a disc of radius spawnRadius; the height is drawn
        // separately, from -50 to 50.
        Vector3 spawnPos = transform.position + new Vector3(randomCircle.x, randomHeight, randomCircle.y);

        GameObject cloud = cloudPool.Dequeue();
        cloud.transform.position = spawnPos;
        cloud.transform.rotation = Quaternion.Euler(-90f, Random.Range(0f, 360f), 0f);
        cloud.SetActive(true);

        ParticleSystem ps = cloud.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            ps.Play();
        }

        activeClouds.Add(cloud);
    }

    void CullDistantClouds()
    {
        // Iterating backwards lets RemoveAt run without skipping the next entry.
        for (int i = activeClouds.Count - 1; i >= 0; i--)
        {
            GameObject cloud = activeClouds[i];
            if (cloud == null) continue;

            // This is a 3D distance, so height counts toward cullRadius.
            float dist = Vector3.Distance(transform.position, cloud.transform.position);
            if (dist > cullRadius)
            {
                // Останавливаем систему перед возвратом в пул
                ParticleSystem ps = cloud.GetComponent<ParticleSystem>();
                if (ps != null) ps.Stop();

                cloud.SetActive(false);
                cloudPool.Enqueue(cloud);
                activeClouds.RemoveAt(i);
            }
        }
    }

    // Методы для изменения из Inspector во время игры
    public void SetSpawnRadius(float newRadius)
    {
        spawnRadius = newRadius;
    }

    public void SetMaxClouds(int max)
    {
        maxActiveClouds = max;
    }
}
