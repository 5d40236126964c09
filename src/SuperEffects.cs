using UnityEngine;
using Unity.VisualScripting;

public class SuperEffects : MonoBehaviour
{
    [Header("Враги")]
    public LayerMask enemyLayerMask = ~0; // LayerMask для поиска врагов
    public float radiusMagneticPulse;
    public ParticleSystem MagnetEffect;

    private void Start()
    {
        MagneticPulse();
    }

    /// <summary>
    /// Fires once, when the object starts. Only colliders carrying FlyingEnemy are affected, and
    /// the added Rigidbody lets gravity pull them down. MagnetEffect must be assigned.
    /// </summary>
    private void MagneticPulse()
    {
        // Получаем все колайдеры в радиусе
        Collider[] enemies = Physics.OverlapSphere(transform.position, radiusMagneticPulse, enemyLayerMask);

        // Отключаем полёт врагов и даём им упасть
        foreach (Collider col in enemies)
        {
            FlyingEnemy enemy = col.GetComponent<FlyingEnemy>();
            if (enemy == null) continue;
            enemy.enabled = false;
            col.AddComponent<Rigidbody>();
            col.AddComponent<DestroyOnFall>();
        }

        MagnetEffect.Play();
    }

    private void OnDrawGizmosSelected()
    {
        // Визуализация радиуса поиска целей (для отладки)
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, radiusMagneticPulse);
    }
}
