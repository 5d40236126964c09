using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating damage number that rises, falls under simple gravity, grows then shrinks, faces the
/// camera, fades, and then destroys itself.
/// </summary>
public class DamagePopup : MonoBehaviour
{
    private const float SPAWN_OFFSET_Y = 2f;
    /// <summary>
    /// Shared by all popups, so each new one renders above the previous ones.
    /// </summary>
    private static int sortingOrder;
    private const float DISAPPEAR_TIMER_MAX = .7f;
    private TextMeshPro textMeshPro;
    private float disappearTimer;
    private Color textColor;
    Vector3 moveVelocity = Vector3.zero;
    private Camera mainCamera;

    public static DamagePopup Create(Vector3 position, int damageAmount)
    {
        // Loaded on every call. The prefab must sit under Resources as "damagetext" with both
        // TextMeshPro and DamagePopup.
        GameObject damagePopupPrefab = Resources.Load<GameObject>("damagetext");
        if (damagePopupPrefab == null)
        {
            Debug.LogError("Префаб 'damagetext' не найден в папке Resources!");
            return null;
        }

        Vector3 spawnPosition = position + Vector3.up * SPAWN_OFFSET_Y;

        // Создаем объект из префаба
        GameObject damagePopupGameObject = Instantiate(damagePopupPrefab, spawnPosition, Quaternion.identity);
        DamagePopup damagePopup = damagePopupGameObject.GetComponent<DamagePopup>();

        if (damagePopup == null)
        {
            Debug.LogError("На префабе damagetext отсутствует компонент DamagePopup!");
            return null;
        }

        damagePopup.Setup(damageAmount);
        return damagePopup;
    }

    /// <summary>
    /// Вызывается при Instantiate — инициализируем компоненты до других скриптов
    /// </summary>
    private void Awake()
    {
        // Awake runs inside Instantiate, so Setup, called right after in Create, finds these
        // references set. The camera is cached once and later camera changes are not seen.
        textMeshPro = GetComponent<TextMeshPro>();
        mainCamera = Camera.main;
    }

    public void Setup(int damageAmount)
    {
        textMeshPro.text = damageAmount.ToString();

        // === ИНДИКАЦИЯ ТИПА УРОНА ===
        if (damageAmount > 100)
        {
            // Only amounts above 100 are yellow. Everything else, including 0 and negative values,
            // is white.
            textMeshPro.color = Color.yellow; // Очень высокий урон
        }
        else if (damageAmount > 0)
        {
            textMeshPro.color = Color.white; // Обычный урон
        }
        else
        {
            textMeshPro.color = Color.white; // По умолчанию обычный урон
        }

        textColor = textMeshPro.color;
        // Timeline: 0.7 s of movement and scaling, then alpha drops by 4 per second, about 0.25 s
        // of fade, roughly 0.95 s total.
        disappearTimer = DISAPPEAR_TIMER_MAX;
        sortingOrder++;
        textMeshPro.sortingOrder = sortingOrder;

        // === ПРОСТАЯ ФИЗИКА ТЕКСТА ===
        // Начальная скорость и направление движения текста:
        // - Случайное горизонтальное направление (разброс)
        // - Скорость вверх (1.5f)
        // - Умножается на 2f для большего эффекта
        moveVelocity = new Vector3(Random.Range(-0.4f, 0.4f), 1.5f, 0f) * 2f;

        // Starts tiny. Initial velocity is (−0.8..0.8, 3, 0); with gravity of 5, it peaks after
        // 0.6 s, about 0.9 units up.
        transform.localScale = Vector3.one * 0.05f;
    }

    /// <summary>
    /// Вызывается после Update, каждый кадр — плавное движение текста
    /// </summary>
    private void LateUpdate()
    {
        // Двигаемся
        transform.position += moveVelocity * Time.deltaTime;
        // Гравитация
        moveVelocity.y -= 5f * Time.deltaTime;

        // Плавное изменение размера (Lerp)
        if (disappearTimer > 0.35f)
        {
            // Grows toward 0.2 while more than half of the 0.7 s remains, then settles toward 0.1.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * 0.2f, Time.deltaTime * 12);
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * 0.1f, Time.deltaTime * 10);
        }

        // Чтобы текст всегда смотрел на камеру
        if (mainCamera != null)
        {
            // Copying the camera's forward keeps the text parallel to the screen.
            transform.forward = mainCamera.transform.forward;
        }

        // Плавное исчезновение
        disappearTimer -= Time.deltaTime;
        if (disappearTimer < 0f)
        {
            // Плавное изменение прозрачности (Fade Out)
            textColor.a -= Time.deltaTime * 4f;
            textMeshPro.color = textColor;
            if (textColor.a <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
