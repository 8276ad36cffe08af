// The start: plays Unity's part for the scripts in src/. It builds the menu and main scenes in code, runs frames and
// passes on typed input, one command a line (click, esc, wait N, type TEXT, press NAME), printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shared static state ties the pieces together: Start must run before Command or Screen, and each
/// scene load refills the button table through BuildMenu or BuildMain.
/// </summary>
public static class Program
{
    // the buttons of the active scene, each with what it does when pressed
    private static readonly Dictionary<string, (GameObject button, Action press)> buttons = new Dictionary<string, (GameObject, Action)>();
    /// <summary>
    /// Set while the menu is built. A type command appends to it only while its object is active in
    /// the hierarchy. After the main scene loads, it still points to the destroyed field, which
    /// counts as inactive.
    /// </summary>
    private static InputField nameBox;
    /// <summary>
    /// The base URL of the local scores server. It is handed to HighScoreTable and GameControl each
    /// time their scene is built.
    /// </summary>
    private static string databaseUrl;
    /// <summary>
    /// This is the height of a column's trigger box. Each pipe is 10 tall, with its centre gap / 2
    /// + 5 = 6.3 from the column centre, so its inner edge sits at ±1.3 and the pipes leave exactly
    /// this gap.
    /// </summary>
    private const float gap = 2.6f;

    /// <summary>
    /// Runs commands until input ends or a script quits. The screen is printed once at start and
    /// again after each command.
    /// </summary>
    public static void Main()
    {
        Start(Directory.GetCurrentDirectory());
        Console.WriteLine(Screen());
        // Engine.quit is tested before reading, so a quit during the last command's frames ends
        // the loop without waiting for another line.
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null;)
        {
            Command(line);
            Console.WriteLine(Screen());
        }
    }

    // starts the scores database over a file in the folder, registers the scenes, keeps PlayerPrefs in the folder and opens the menu
    public static void Start(string folder)
    {
        string data = Path.Combine(folder, "scores.json");
        // Binding to port 0 lets the system choose a free loopback port. The listener is stopped
        // again so the database server can listen on that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        new ScoresDatabaseServer(data, port);
        databaseUrl = "http://127.0.0.1:" + port + "/";
        // Set before any scene is built, so every PlayerPrefs read and write goes to this folder.
        PlayerPrefs.path = Path.Combine(folder, "playerprefs.json");
        // Cleared because the flag is static, so Main's loop and the wait command run again after
        // an earlier quit.
        Engine.quit = false;
        // The build indices are what LoadScene(int) resolves, so index 1 always gives the main
        // scene.
        SceneManager.AddScene("menu", 0, BuildMenu);
        SceneManager.AddScene("main", 1, BuildMain);
        // Called outside a frame, the load builds the menu at once, and its scripts Awake as they
        // are added. The frame that follows runs their Start and first Update.
        SceneManager.LoadScene("menu");
        Engine.Frame();
    }

    public static void Command(string line)
    {
        // The line is split into at most two parts, so "type Ann Lee" keeps "Ann Lee" as one
        // argument. An empty line gives words[0] == "", which falls to default.
        string[] words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        // If this command loads a scene, the old first object is destroyed and compares equal to
        // null, so one more frame runs afterwards to Start the new scene's scripts.
        GameObject shown = Engine.objects[0];
        switch (words[0])
        {
            case "click":
                // Scripts see the mouse-button-down only during this one frame, because Frame
                // clears it at its end.
                Engine.Frame(mouse: true);
                break;
            case "esc":
                Engine.Frame(escape: true);
                break;
            case "wait":
                // "wait 3" runs three frames, and a count of 0 or less runs none. A missing or
                // non-numeric count makes int.Parse throw. The loop stops early once a script
                // quits.
                for (int i = int.Parse(arg); i > 0 && !Engine.quit; i--)
                    Engine.Frame();
                break;
            // When the guard fails (an inactive name box, or an unknown or hidden button), the
            // case is skipped and default prints the refusal.
            case "type" when nameBox != null && nameBox.gameObject.activeInHierarchy:
                nameBox.text += arg;
                break;
            // The press runs as the frame's events, ahead of Start and Update, so scripts see its
            // effects within the same frame.
            case "press" when buttons.TryGetValue(arg, out var b) && b.button.activeInHierarchy:
                Engine.Frame(events: b.press);
                break;
            default:
                Console.WriteLine("can't do now: " + line);
                break;
        }
        // a scene that was loaded shows after its first frame
        if (shown == null && !Engine.quit)
            Engine.Frame();
    }

    // the active scene, then each active object with its position and text
    public static string Screen()
    {
        // Objects that are inactive, inside a hidden parent, or prefabs fail activeInHierarchy and
        // are left out. Positions are world positions printed with invariant culture and two
        // decimals, e.g. Bird (-1.50, 1.00).
        StringBuilder screen = new StringBuilder("[" + SceneManager.GetActiveScene().name + "]\n");
        foreach (GameObject o in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Vector3 p = o.transform.position;
            // A Text component is preferred over an InputField. An object with neither prints no
            // quoted text.
            string text = o.GetComponent<Text>()?.text ?? o.GetComponent<InputField>()?.text;
            screen.AppendFormat(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00}){3}\n", o.name, p.x, p.y, text == null ? "" : " \"" + text + "\"");
        }
        return screen.ToString();
    }

    private static void BuildMenu()
    {
        // The previous scene's objects were destroyed before a build runs, so its button entries
        // are dropped here.
        buttons.Clear();
        GameObject canvas = Make("menu", null, 0, 0, true);
        GameControlerMenu menu = canvas.AddComponent<GameControlerMenu>();
        menu.bestScoreText = Label("bestScore", canvas.transform, 0, 100);
        Button("play", canvas.transform, 0, 0, canvas.AddComponent<loadScene>().OnMouseButton);
        Button("scores", canvas.transform, 0, -50, menu.showWorldBestScore);
        Button("quit", canvas.transform, 0, -100, menu.quitGame);

        // The name prompt and the score table start hidden. GameControlerMenu receives references
        // so it can show them.
        menu.getNameObject = Hidden("getName", canvas.transform, 0, 0);
        menu.input = nameBox = Make("nameInput", menu.getNameObject.transform, 0, 0, true).AddComponent<InputField>();
        Button("submit", menu.getNameObject.transform, 0, -40, menu.submitName);

        menu.HighScoreTable = Hidden("HighScoreTable", canvas.transform, 0, 0);
        Transform panel = Make("Panel", menu.HighScoreTable.transform, 0, 0, true).transform;
        // The template row sits in a container 180 above the panel, and its three labels are the
        // columns at x = -100, 0 and 100.
        Transform template = Make("highScoreEntryTemplate", Make("highScoreEntryContainer", panel, 0, 180, true).transform, 0, 0, true).transform;
        Label("tempPosText", template, -100, 0);
        Label("tempScoreText", template, 0, 0);
        Label("tempNameText", template, 100, 0);
        Button("close", panel, 0, -250, menu.hideWorldBestScore);
        // The table object is hidden, so this script's Awake waits until the object is shown, by
        // which time databaseUrl has been set.
        menu.HighScoreTable.AddComponent<HighScoreTable>().databaseUrl = databaseUrl;
    }

    private static void BuildMain()
    {
        buttons.Clear();
        GameObject control = Make("gameControl", null, 0, 0);
        control.AddComponent<AudioSource>().clip = "point";
        GameControl game = control.AddComponent<GameControl>();
        // The control object is active, so GameControl's Awake already ran inside AddComponent.
        // Fields assigned here are first visible from Start on.
        game.databaseUrl = databaseUrl;
        game.scoreText = Label("ScoreText", null, 0, 200, "0");
        // The same label is reached both as a Text and as its GameObject.
        game.ScoreText = game.scoreText.gameObject;
        game.beReady = Label("beReady", null, 0, 50, "Get Ready").gameObject;

        game.GameOverImage = Hidden("GameOverImage", null, 0, 400);
        Transform panel = game.GameOverImage.transform;
        game.finalScoreText = Label("finalScore", panel, 80, 20, "0");
        game.bestScoreText = Label("bestScore", panel, 80, -20, "0");
        // All four medals share one spot left of the scores, and all start hidden.
        game.BronzeMedal = Hidden("BronzeMedal", panel, -80, 0);
        game.SilverMedal = Hidden("SilverMedal", panel, -80, 0);
        game.GoldMedal = Hidden("GoldMedal", panel, -80, 0);
        game.PlatinumMedal = Hidden("PlatinumMedal", panel, -80, 0);
        game.NewBest = Hidden("NewBest", panel, 40, 0);
        game.Restart = Hidden("Restart", null, 0, -150);
        loadScene loader = game.Restart.AddComponent<loadScene>();
        Button("restart", game.Restart.transform, -60, 0, loader.restart);
        Button("home", game.Restart.transform, 60, 0, loader.backToHome);

        // Gravity is off at first. With mass 0.25, each AddForce changes velocity four times as
        // much as it would at mass 1.
        GameObject bird = Make("Bird", null, -1.5f, 1);
        Rigidbody2D body = bird.AddComponent<Rigidbody2D>();
        body.mass = 0.25f;
        body.gravityScale = 0;
        Box(bird, 0.5f, 0.4f);
        // GetComponents<AudioSource>() returns these in the order they are added here.
        foreach (string clip in new[] { "swoosh", "wing", "hit", "die" })
            bird.AddComponent<AudioSource>().clip = clip;
        bird.AddComponent<Animator>();
        bird.AddComponent<Bird>();

        // the column prefab: a trigger box in the gap between the two pipes
        GameObject prefab = Make("column", null, 0, 0);
        // A prefab is never active in the hierarchy, so neither it nor its pipes run or collide.
        // Instantiate makes new GameObjects with prefab left false, so only the clones take part.
        prefab.prefab = true;
        prefab.AddComponent<Rigidbody2D>().isKinematic = true;
        // Only this box sends OnTriggerEnter2D. The pipes have no body of their own, so the
        // physics step finds the column's kinematic body above them and their overlaps with the
        // bird give OnCollisionEnter2D.
        Box(prefab, 0.2f, gap).isTrigger = true;
        Box(Make("topPipe", prefab.transform, 0, gap / 2 + 5), 1, 10);
        Box(Make("bottomPipe", prefab.transform, 0, -gap / 2 - 5), 1, 10);
        prefab.AddComponent<column>();
        Make("columnPool", null, 0, 0).AddComponent<columnPool>().columnPrefab = prefab;

        // This makes two 12-wide tiles at x = 0 and x = 12. Each has its centre at -4.5 and height
        // 1, so its top edge lies at y = -4.
        for (int i = 0; i < 2; i++)
        {
            GameObject ground = Make("ground", null, i * 12, -4.5f);
            ground.AddComponent<Rigidbody2D>().isKinematic = true;
            Box(ground, 12, 1);
            ground.AddComponent<scrollingObject>();
            ground.AddComponent<repeatingBackground>();
        }
    }

    /// <summary>
    /// UI objects get a RectTransform. The position is local to the parent, and a null parent puts
    /// the object at the scene root.
    /// </summary>
    private static GameObject Make(string name, Transform parent, float x, float y, bool ui = false)
    {
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector2(x, y);
        return go;
    }

    /// <summary>
    /// The object is deactivated before any script is added, so scripts added to it later don't
    /// Awake until it is shown.
    /// </summary>
    private static GameObject Hidden(string name, Transform parent, float x, float y)
    {
        GameObject go = Make(name, parent, x, y, true);
        go.SetActive(false);
        return go;
    }

    private static Text Label(string name, Transform parent, float x, float y, string text = "")
    {
        Text label = Make(name, parent, x, y, true).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// A button is only a name and an action, run by the press command. A repeated name replaces
    /// the earlier entry.
    /// </summary>
    private static void Button(string name, Transform parent, float x, float y, Action press)
    {
        buttons[name] = (Make(name, parent, x, y, true), press);
    }

    /// <summary>
    /// The collider is returned so callers can make it a trigger.
    /// </summary>
    private static BoxCollider2D Box(GameObject go, float width, float height)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }
}
