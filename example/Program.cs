// Запуск игры на заглушке Unity: строит сцену, запускает её и переводит введённые строки в ввод игрока.
using System;
using System.Globalization;
using System.Linq;
using Microlight.MicroBar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    const string Usage = "команды: hold KEY | release KEY | press KEY | click NAME | wait SECONDS | show  (KEY: W A S D Space LeftControl LeftShift Escape R Mouse0)";

    public static void Main(string[] args)
    {
        // Passing vortex as the first argument builds the Vortex prototype instead, so arena stays
        // null and Show skips the Arena's panels.
        Arena arena = args.FirstOrDefault() == "vortex" ? null : new Arena();
        if (arena == null) new Vortex();
        // The whole scene is constructed before Host.StartScene, and one frame runs before the
        // first command is read.
        Host.StartScene();
        Host.Frame();

        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // A second word counts only when there are exactly two words, so hold W extra gives
            // null and prints Usage.
            string argument = words.Length == 2 ? words[1] : null;
            // Enum.TryParse also accepts numbers, so press 32 would parse, but the letter test on
            // the first character rejects it. TryParse on null returns false, so argument[0] is
            // never read then.
            bool isKey = Enum.TryParse(argument, out KeyCode key) && char.IsLetter(argument[0]);
            if (words[0] == "hold" && isKey) Host.Hold(key);
            else if (words[0] == "release" && isKey) Host.Release(key);
            else if (words[0] == "press" && isKey) { Host.Press(key); Host.Frame(); }
            else if (words[0] == "click" && argument != null) Click(argument);
            else if (words[0] == "wait" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) Host.Run(seconds);
            else if (words[0] == "show" && words.Length == 1) Show(arena);
            else Console.WriteLine(Usage);
        }
        if (Host.QuitRequested) Console.WriteLine("Игра закрыта.");
    }

    static void Click(string name)
    {
        // Matches a button by its GameObject name, such as Resume or Upgrade3, and takes the first
        // match on duplicates.
        Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
        if (button == null) Console.WriteLine($"Кнопки {name} нет на экране.");
        Host.Click(button);
        Host.Frame();
    }

    static void Show(Arena arena)
    {
        Console.WriteLine($"=== Экран: {Time.time:F1} с{(Time.timeScale == 0f ? ", пауза" : "")}, курсор {Cursor.lockState}");
        if (arena != null)
            foreach (GameObject panel in new[] { arena.pausePanel, arena.upgradePanel, arena.deathScreen })
                Console.WriteLine($"панель {panel.name}: {(panel.activeInHierarchy ? "открыта" : "закрыта")}");
        foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>())
        {
            // A text whose parent holds a Button is that button's label, as Build.Button lays them
            // out, so a non-interactable button is flagged through its label.
            Button button = text.transform.parent?.GetComponent<Button>();
            string state = button != null && !button.interactable ? " (недоступна)" : "";
            Console.WriteLine($"текст {Path(text.transform)}{state}: {text.text.Replace("\n", " | ")}");
        }
        foreach (MicroBar bar in Object.FindObjectsOfType<MicroBar>())
            Console.WriteLine($"полоса {Path(bar.transform)}: {bar.CurrentValue:F0}/{bar.MaxValue:F0}");
        foreach (Transform t in Object.FindObjectsOfType<Transform>().Where(t => !t.CompareTag("Untagged")))
            Console.WriteLine($"{t.gameObject.tag} {t.name} {t.position}");
    }

    /// <summary>
    /// Builds the hierarchy path recursively, for example HUD/PausePanel/Resume/Text.
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
