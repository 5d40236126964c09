/*
 * Sets up the Canvas on this object at Start. It can switch the canvas to world space, then finds
 * the object tagged playerTag and takes the first Camera on it or its children. That camera is
 * assigned to the canvas and the canvas is scaled down. Each failed lookup logs an error and
 * returns, so the later steps do not run.
 */
using UnityEngine;

public class AutoSetWorldCamera : MonoBehaviour
{
    [Header("Настройки камеры")]
    [Tooltip("Тег объекта игрока (по умолчанию 'Player')")]
    public string playerTag = "Player";
    [Tooltip("Автоматически установить Render Mode = World Space")]
    public bool forceWorldSpace = true;
    [Tooltip("Масштаб Canvas для World Space (обычно 0.01f)")]
    public float worldSpaceScale = 0.01f;

    void Start()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("Компонент Canvas не найден на " + gameObject.name);
            return;
        }

        // 1. Force World Space, если нужно
        if (forceWorldSpace)
        {
            canvas.renderMode = RenderMode.WorldSpace;
            // Clearing it first means that if the player or camera lookup below fails, the canvas
            // is left with no camera rather than an old one.
            canvas.worldCamera = null; // Сбрасываем перед назначением
        }

        // 2. Найти игрока по тегу
        GameObject playerObject = GameObject.FindGameObjectWithTag(playerTag);
        if (playerObject == null)
        {
            Debug.LogError($"Объект с тегом '{playerTag}' не найден! Камера не назначена.");
            return;
        }

        // 3. Найти камеру в детях игрока
        Camera playerCamera = playerObject.GetComponentInChildren<Camera>();
        if (playerCamera == null)
        {
            Debug.LogError($"Камера не найдена в объекте '{playerObject.name}' или его детях!");
            return;
        }

        // 4. Назначить камеру в Canvas
        canvas.worldCamera = playerCamera;

        // 5. Установить масштаб для World Space
        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            canvas.transform.localScale = Vector3.one * worldSpaceScale;
        }

        Debug.Log($"✅ Камера '{playerCamera.name}' назначена для Canvas '{canvas.name}'!");
    }
}
