/// <summary>
/// Contract for anything that can receive integer damage through TakeDamage.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int damage);
}
