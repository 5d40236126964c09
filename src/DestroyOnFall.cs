/*
 * Destroys this object five seconds after it collides with a Floor-tagged object.
 */
using UnityEngine;

public class DestroyOnFall : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("Floor"))
        {
            Destroy(gameObject, 5);
        }
    }
}
