// The host's part: builds the scene "Game", runs its frames, feeds it the commands read and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives the game from standard input. Main parses the switches, Launch builds the scene and runs
/// one frame, and then each command line advances whole frames with the input it sets. After each
/// command, Describe prints one status line.
/// </summary>
public static class Program {
    /// <summary>
    /// Every command moves time in whole frames of this length, a sixtieth of a second.
    /// </summary>
    public const float frame = 1f / 60f;

    public static void Main(string[] args) {
        bool auto = false;
        // Without --seed the tick count seeds Random, so runs differ. Passing --seed N with the
        // same commands makes the random draws repeat.
        int seed = Environment.TickCount;
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CecilsRevenge");
        // A switch that takes a value consumes the next argument, so a missing value throws
        // IndexOutOfRangeException. Unknown arguments are skipped.
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--auto")
                auto = true;
            else if (args[i] == "--seed")
                seed = int.Parse(args[++i]);
            else if (args[i] == "--data")
                data = args[++i];
        }
        Launch(auto, seed, data);
        Console.WriteLine(Describe());
        string line;
        // Stops at end of input or once Host.quit is set, which Application.Quit does.
        while (!Host.quit && (line = Console.ReadLine()) != null) {
            // Blank lines are skipped and print nothing. Splitting an empty line gives no words,
            // and Command would fail on words[0].
            if (line.Trim().Length == 0)
                continue;
            Command(line);
            Console.WriteLine(Describe());
        }
    }

    public static void Launch(bool auto, int seed, string data) {
        // Creates the folder, with no error if it already exists, before persistentDataPath points
        // at it.
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        UnityEngine.Random.InitState(seed);
        // auto must be set before LoadScene because Build reads it.
        GameScene.auto = auto;
        Host.RegisterScene("Game", GameScene.Build);
        Host.LoadScene("Game");
        // One frame runs straight away, so the behaviours get Start and one Update before the
        // first status line is printed.
        Host.Frame(frame);
    }

    public static void Command(string line) {
        // The second word picks the side. "left" puts the finger at a quarter of the screen width;
        // anything else, including no word, puts it at three quarters. At width 1280 that is x 320
        // or x 960, at y 100.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        var finger = new Vector2(Screen.width * (argument == "left" ? 0.25f : 0.75f), 100f);
        switch (words[0]) {
            case "wait":
                // wait with no number throws in float.Parse.
                Run(Seconds(argument), null);
                break;
            case "hold":
                // hold: one frame with the touch beginning, then the touch stationary for the
                // rest. hold left 1 runs 1 + round(0.9833 / 0.01667) = 1 + 59 = 60 frames. A hold
                // without a time throws on words[2].
                Run(frame, new Touch { phase = TouchPhase.Began, position = finger });
                Run(Seconds(words[2]) - frame, new Touch { phase = TouchPhase.Stationary, position = finger });
                break;
            case "tap":
                // tap: one frame with the touch beginning, then one frame with no touches at all.
                // No Ended phase is sent.
                Run(frame, new Touch { phase = TouchPhase.Began, position = finger });
                Run(frame, null);
                break;
            case "click":
                // The button counts as pressed for exactly one frame and is cleared before the
                // next command.
                Input.mouseButtonDown = true;
                Run(frame, null);
                Input.mouseButtonDown = false;
                break;
            case "press":
                // One idle frame runs first. The handler is then called directly between frames,
                // so its effects show in the status line printed right after.
                Run(frame, null);
                Press(argument);
                break;
            default:
                Console.WriteLine("commands: wait S, hold left|right S, tap left|right, click, press play|retry|scores|close");
                break;
        }
    }

    static float Seconds(string text) {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The touches stay set for the whole run, then round(seconds / frame) frames are stepped. 0.5
    /// s gives 30 frames. Anything under half a frame, or negative, runs none and only changes the
    /// touches.
    /// </summary>
    static void Run(float seconds, Touch? touch) {
        Input.touches = touch.HasValue ? new[] { touch.Value } : new Touch[0];
        for (int i = (int)Math.Round(seconds / frame); i > 0; i--)
            Host.Frame(frame);
    }

    // Clicks the button, as the frame's UI does, if its panel is on screen.
    static void Press(string button) {
        var menus = UnityEngine.Object.FindObjectsOfType<UIMenuManager>()[0];
        bool mainMenu = menus.mainMenu.gameObject.activeInHierarchy, gameOver = menus.gameOver.gameObject.activeInHierarchy;
        // A button whose panel is hidden does nothing. scores goes to the main menu if it shows,
        // otherwise to game over. close needs no panel.
        if (button == "play" && mainMenu)
            menus.mainMenu.OnPlayClicked();
        else if (button == "retry" && gameOver)
            menus.gameOver.OnRetryClicked();
        else if (button == "scores" && mainMenu)
            menus.mainMenu.OnScoresClicked();
        else if (button == "scores" && gameOver)
            menus.gameOver.OnScoresClicked();
        else if (button == "close")
            UnityEngine.Object.FindObjectsOfType<UICloseButton>()[0].Close();
    }

    /// <summary>
    /// The clock shown is real time, which moves a full frame each step even while timescale slows
    /// game time.
    /// </summary>
    public static string Describe() {
        var game = GameManager.instance;
        var menus = UnityEngine.Object.FindObjectsOfType<UIMenuManager>()[0];
        var panels = new List<string>();
        if (menus.mainMenu.gameObject.activeInHierarchy)
            panels.Add("main menu");
        if (menus.pregameTutorial.gameObject.activeInHierarchy)
            panels.Add("tutorial");
        if (menus.inGameHud.gameObject.activeInHierarchy)
            panels.Add("hud score " + menus.inGameHud.score.text + (menus.inGameHud.feastPrompt.activeInHierarchy ? " FEAST!" : ""));
        if (menus.gameOver.gameObject.activeInHierarchy)
            panels.Add("game over score " + menus.gameOver.score.text + " best " + menus.gameOver.highScore.text);
        var player = game.player;
        // The lion counts as gone once its model object is inactive; otherwise its step is shown,
        // with feasting when set.
        string lion = !player.playerAnimation.gameObject.activeSelf ? "gone" : "step " + player.step + (player.feasting ? " feasting" : "");
        // An inactive dentist shows as dead once any dentist has been killed, and as hidden before
        // the first kill.
        string dentist = game.enemy.gameObject.activeSelf ? (game.enemy.walking ? "walking" : "standing") : game.dentistsKilled > 0 ? "dead" : "hidden";
        bool flash = ScreenFlash.instance.flash.activeSelf;
        return string.Format(CultureInfo.InvariantCulture, "t={0:0.00} {1} [{2}] lion: {3}, killed {4}, dentist: {5}, torn {6}, arrows {7}, timescale {8:0.00}{9}",
            Time.realtimeSinceStartup, game.gameState, string.Join(", ", panels), lion, game.dentistsKilled, dentist, Torn(), ArrowsInFlight().Length, Time.timeScale, flash ? ", FLASH" : "");
    }

    // Parts of the dentist's ragdoll sent flying.
    public static int Torn() {
        // With no ragdoll the count is 0. Only the first ragdoll found is read, and a part counts
        // while its body's vertical velocity is above zero.
        var ragdoll = UnityEngine.Object.FindObjectsOfType<Ragdoll>().FirstOrDefault();
        return ragdoll == null ? 0 : ragdoll.dismembermentSections.Count(s => s.GetComponent<Rigidbody>().velocity.y > 0f);
    }

    // Arrows not yet on the floor.
    public static Arrow[] ArrowsInFlight() {
        // The cut-off is y -0.49: an arrow at that height or lower no longer counts.
        return UnityEngine.Object.FindObjectsOfType<Arrow>().Where(a => a.transform.position.y > -0.49f).ToArray();
    }
}
