/*
 * A pause menu toggled with Escape. Pausing sets Time.timeScale to 0 and shows the panel; Resume
 * undoes both, and each also tells the FlyCamera to unlock or lock the cursor. The game starts
 * paused. ToggleText switches which of two texts is visible, with textA shown first.
 */
using TMPro;
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public GameObject pausePanel;
    public FlyCamera playerController;              
    
    [Header("Переключение между двумя текстами")]
    [Tooltip("Первый текст (активен по умолчанию)")]
    public TextMeshProUGUI textA;
    [Tooltip("Второй текст (скрыт по умолчанию)")]
    public TextMeshProUGUI textB;

    private bool isPaused;
    private bool showingTextA = true;

    void Start()
    {
        Pause();
        // ← Разблокируем курсор и ставим паузу при старте

        if (playerController != null)
        {
            playerController.PauseGameAndUnlockCursor();
        }
        
        UpdateTextVisibility();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isPaused) Resume();
            else Pause();
        }
    }
    
    public void Pause()
    {
        if (playerController != null)
        {
            playerController.PauseGameAndUnlockCursor();
        }

        // A timeScale of 0 freezes deltaTime-driven movement and stops FixedUpdate, but Update
        // still runs, so Escape keeps working while paused.
        Time.timeScale = 0f;
        pausePanel.SetActive(true);
        isPaused = true;
    }

    public void Resume()
    {
        // Возобновляем игру и блокируем курсор в игровой камере
        if (playerController != null)
        {
            playerController.ResumeGameAndLockCursor();
        }

        Time.timeScale = 1f;
        pausePanel.SetActive(false);
        isPaused = false;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    // Переключение между двумя текстами
    public void ToggleText()
    {
        // Each call flips the flag, so two calls bring back the original text.
        showingTextA = !showingTextA;
        UpdateTextVisibility();
    }

    private void UpdateTextVisibility()
    {
        if (textA != null)
            textA.gameObject.SetActive(showingTextA);
        if (textB != null)
            textB.gameObject.SetActive(!showingTextA);
    }
}
