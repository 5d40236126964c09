/*
 * Float health that, on death, spawns an XP orb half a unit below the object, notifies
 * SpawnManager if one exists, and destroys the object.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    private float hp;
    public float maxHP = 50f;
    public GameObject xpOrbPrefab;
    
    void Start()
    {
        hp = maxHP;
    }

    public void TakeDamage(float dmg)
    {
        // Once hp has reached zero, further damage is ignored, so Die cannot run a second time.
        if (hp <= 0f) return;
        hp -= dmg;
        if (hp <= 0f) Die();
    }

    void Die()
    {
        Instantiate(xpOrbPrefab, transform.position - Vector3.up * 0.5f, Quaternion.identity);

        // Мгновенный спавн нового врага
        if (SpawnManager.instance != null)
        {
            SpawnManager.instance.OnEnemyDied(gameObject);
        }
        Destroy(gameObject);
    }
}
