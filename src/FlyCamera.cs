using UnityEngine;

/// <summary>
/// Fly camera. It only moves while the cursor is locked; rotation is copied each frame from
/// freeLook.
/// </summary>
public class FlyCamera : MonoBehaviour
{
	/// <summary>
	/// Focused is the global cursor lock state, not a field, so any script that locks or unlocks
	/// the cursor toggles it.
	/// </summary>
	static bool Focused
	{
		get => Cursor.lockState == CursorLockMode.Locked;
		set
		{
			Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
			Cursor.visible = !value;
		}
	}

	[Header("Movement")]
	public float acceleration = 50; // units/second/second
	public float accSprintMultiplier = 4; // Sprint speed multiplier
	public float dampingCoefficient = 5; // Tunable, lower values will result in longer glide and vice versa
	public float lookSensitivity = 1; // Mouse look sensitivity

	[Header("Look")]
	public GameObject freeLook;

	[Header("Cursor")]
	public bool focusOnEnable = true; // enable/disable cursor locking

	private Vector3 velocity; // current velocity

	void OnEnable()
	{
		if (focusOnEnable) Focused = true;
	}

	/// <summary>
	/// Always unlocks on disable, whatever focusOnEnable says.
	/// </summary>
	void OnDisable()
	{
		Focused = false;
	}

	void Update()
	{
		// When unlocked, this returns before damping and movement, so the velocity is kept until
		// the next lock.
		if (Focused)
        {
            UpdateInput();
        }
		else return;

        // Physics
        velocity = Vector3.Lerp(velocity, Vector3.zero, dampingCoefficient * Time.deltaTime);
		// After damping by dampingCoefficient × deltaTime, speed levels off near acceleration /
		// damping: 50 / 5 = 10 units/s, or 40 with sprint. With timeScale 0, deltaTime is 0 and
		// nothing moves.
		transform.position += velocity * Time.deltaTime;
	}

	private void UpdateInput()
	{
		velocity += GetAccelerationVector() * Time.deltaTime;

		// freeLook must be assigned; its rotation overrides this transform every frame.
		transform.rotation = freeLook.transform.rotation;
	}

	Vector3 GetAccelerationVector()
	{
		// Get camera vectors
		Vector3 forwards = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
		// Flattened so W/S and A/D stay level whatever the pitch. Looking straight up or down
		// yields zero, so those keys do nothing then.
		Vector3 right = Vector3.ProjectOnPlane(transform.right, Vector3.up).normalized;
		Vector3 up = Vector3.up;

		// Keyboard commands
		float forward = 0, side = 0, vertical = 0;
		if (Input.GetKey(KeyCode.W)) forward++;
		if (Input.GetKey(KeyCode.S)) forward--;
		if (Input.GetKey(KeyCode.D)) side++;
		if (Input.GetKey(KeyCode.A)) side--;
		if (Input.GetKey(KeyCode.Space)) vertical++;
		if (Input.GetKey(KeyCode.LeftControl)) vertical--;
		Vector3 direction = forwards * forward + right * side + up * vertical;
		// Keeps diagonals at the same acceleration as single keys. With no key held, it stays
		// zero.
		direction.Normalize();

		bool sprint = Input.GetKey(KeyCode.LeftShift);

		float accSpeed = (sprint ? acceleration * accSprintMultiplier : acceleration);
		// Compute acceleration vector
		return direction * accSpeed;
	}

	/// <summary>
    /// Останавливает время и сбрасывает блокировку курсора
    /// </summary>
    public void PauseGameAndUnlockCursor()
    {
        // Unlocking also makes Focused false, so Update stops moving the camera until the cursor
        // is locked again.
        Debug.Log("[FlyCamera] PauseGameAndUnlockCursor() called");
        
        // 1. Ставим паузу через timeScale
        Time.timeScale = 0f;
        Debug.Log($"[FlyCamera] Time.timeScale set to: {Time.timeScale}");
        
        // 2. Сбрасываем блокировку и показываем курсор
        UnlockCursor();
        
        // 3. Сбрасываем скорость камеры, чтобы она не "уплывала" во время паузы
        velocity = Vector3.zero;
        
        // 4. Debug - проверяем состояние курсора
        Debug.Log($"[FlyCamera] Cursor.lockState after unlock: {Cursor.lockState}");
        Debug.Log($"[FlyCamera] Cursor.visible after unlock: {Cursor.visible}");
    }

    /// <summary>
    /// Возобновляет время и блокирует курсор для игрового процесса
    /// </summary>
    public void ResumeGameAndLockCursor()
    {
        // timeScale is set to 1, not to whatever it was before the pause.
        Debug.Log("[FlyCamera] ResumeGameAndLockCursor() called");
        
        // 1. Возобновляем время
        Time.timeScale = 1f;
        Debug.Log($"[FlyCamera] Time.timeScale set to: {Time.timeScale}");
        
        // 2. Блокируем курсор и скрываем
        LockCursor();
        
        // 3. Debug - проверяем состояние курсора
        Debug.Log($"[FlyCamera] Cursor.lockState after lock: {Cursor.lockState}");
        Debug.Log($"[FlyCamera] Cursor.visible after lock: {Cursor.visible}");
    }

    /// <summary>
    /// Блокирует курсор в центре экрана и скрывает его
    /// </summary>
    public void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        
        Debug.Log("[FlyCamera] Cursor LOCKED");
    }

    /// <summary>
    /// Разблокирует курсор (показываем и позволяем двигать)
    /// </summary>
    public void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        
        Debug.Log("[FlyCamera] Cursor UNLOCKED");
    }

    /// <summary>
    /// Проверит, заблокирован ли курсор в данный момент
    /// </summary>
    public bool IsCursorLocked()
    {
        // Stricter than Focused: it also requires the cursor to be hidden.
        return Cursor.lockState == CursorLockMode.Locked && !Cursor.visible;
    }
}
