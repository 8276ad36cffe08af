/*
 * Drives the game through Program.Start and Program.Command strings, then checks the result in
 * Engine.objects, PlayerPrefs, the captured console text and the scores.json file in the test's
 * folder. The constructor captures the console and starts the program in a fresh temporary folder,
 * and tests call Program.Start again on that folder to simulate a relaunch. Small helpers find
 * objects by name and read their texts. Die waits frame by frame until the game is over. Leaders
 * and SetLeaders read and write the stored top table, and Rows reads the table as it is drawn.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Each test plays through the example's scenes and commands, in a folder of its own.
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder and therefore
    /// its own scores.json.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Capture starts before Program.Start so that log lines written while starting are kept
        // for the Contains checks.
        Console.SetOut(output);
        Program.Start(folder);
    }

    /// <summary>
    /// Runs the commands in the given order, for example "press play", "type Ana", "click", "esc"
    /// or "wait 10".
    /// </summary>
    private static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Program.Command(command);
    }

    private static GameObject Find(string name) => Engine.objects.Find(o => o.name == name);
    private static string Text(string name) => Find(name).GetComponent<Text>().text;
    private static string Scene() => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Pooled columns are clones, so they carry Unity's "(Clone)" suffix in their names.
    /// </summary>
    private static GameObject[] Columns() => Engine.objects.Where(o => o.name == "column(Clone)").ToArray();

    /// <summary>
    /// Waits one frame at a time until the Restart button is active, stopping after 1000 waits so a
    /// game that never ends makes the following asserts fail instead of hanging the test.
    /// </summary>
    private static void Die()
    {
        for (int i = 0; i < 1000 && !Find("Restart").activeSelf; i++)
            Do("wait 1");
    }

    /// <summary>
    /// Lists the stored entries in file order as "id name score", so {"id": "p5", "name": "n5",
    /// "score": 5} reads as "p5 n5 5".
    /// </summary>
    private string[] Leaders() =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "scores.json")))["highScore"].AsArray().Select(e => e["id"] + " " + e["name"] + " " + e["score"]).ToArray();

    /// <summary>
    /// Each drawn row joins its position, score and name texts, giving for example "1ST 9 n9".
    /// </summary>
    private static string[] Rows() =>
        Engine.objects.Where(o => o.name == "highScoreEntryTemplate(Clone)")
            .Select(o => string.Join(" ", new[] { "tempPosText", "tempScoreText", "tempNameText" }.Select(t => o.transform.Find(t).GetComponent<Text>().text)))
            .ToArray();

    /// <summary>
    /// Writes the entries in the order given, each with id "p" plus the score and name "n" plus the
    /// score.
    /// </summary>
    private void SetLeaders(params int[] scores) =>
        File.WriteAllText(Path.Combine(folder, "scores.json"), "{\"highScore\": [" + string.Join(",", scores.Select(s => $"{{\"id\": \"p{s}\", \"name\": \"n{s}\", \"score\": {s}}}")) + "]}");

    [Fact]
    public void MenuShowsSavedBestScore()
    {
        PlayerPrefs.SetInt("BestScore", 7);
        // Restarts after setting the preference so the menu reads the new value.
        Program.Start(folder);
        Assert.Equal("My Best Score: 7", Text("bestScore"));
    }

    [Fact]
    public void FirstRunMakesIdAndAsksNameOnce()
    {
        // "0" is the default the test uses to mean that no id has been made.
        string id = PlayerPrefs.GetString("UserId", "0");
        Assert.NotEqual("0", id);
        Assert.True(Find("getName").activeSelf);
        Do("type Ana", "press submit");
        Assert.Equal("Ana", PlayerPrefs.GetString("UserName", "0"));
        Assert.False(Find("getName").activeSelf);

        // A second start with the same prefs must neither ask for the name again nor replace the
        // id.
        Program.Start(folder);
        Assert.False(Find("getName").activeSelf);
        Assert.Equal(id, PlayerPrefs.GetString("UserId", "0"));
    }

    [Fact]
    public void EscClosesTableElseQuits()
    {
        Do("press scores");
        Assert.True(Find("HighScoreTable").activeSelf);
        Do("esc");
        Assert.False(Find("HighScoreTable").activeSelf);
        Assert.False(Engine.quit);
        Do("esc");
        Assert.True(Engine.quit);

        Program.Start(folder);
        Do("press quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void ButtonsAndEscChangeScenes()
    {
        Do("press play");
        Assert.Equal("main", Scene());
        Do("esc");
        Assert.Equal("menu", Scene());

        Do("press play", "click");
        GameControl first = GameControl.instance;
        Die();
        Do("press restart");
        Assert.Equal("main", Scene());
        // A destroyed Unity object compares equal to null, so this shows the old controller was
        // replaced and the new one waits for a click.
        Assert.True(first == null && GameControl.instance != null && !GameControl.instance.gameStarted);
        Do("click");
        Die();
        Do("press home");
        Assert.Equal("menu", Scene());
    }

    [Fact]
    public void ClicksStartTheGameAndFlap()
    {
        Do("press play");
        Rigidbody2D bird = Find("Bird").GetComponent<Rigidbody2D>();
        Do("wait 10");
        Assert.True(Find("beReady").activeSelf);
        // Before the first click the bird does not fall and the ready prompt stays up.
        Assert.Equal(0, bird.velocity.y);

        Do("click");
        Assert.False(Find("beReady").activeSelf);
        Assert.True(bird.velocity.y > 0);
        Do("wait 40");
        // Forty frames after the flap, gravity has turned the upward velocity negative.
        Assert.True(bird.velocity.y < 0);
        float angle = bird.transform.eulerAngles.z;

        Do("click", "wait 5");
        Assert.True(bird.velocity.y > 0);
        Assert.NotEqual(angle, bird.transform.eulerAngles.z);
        // The flap tilts the bird upward, and the tilt stays between 0 and 60 degrees.
        Assert.InRange(bird.transform.eulerAngles.z, 0, 60);
        Assert.Contains("Bird trigger Flap", output.ToString());
    }

    [Fact]
    public void ColumnsComeFromThePoolAndMove()
    {
        Do("press play", "click", "wait 1");
        GameObject[] columns = Columns();
        Assert.Equal(5, columns.Length);
        // Right after start only one column has left the pool for the right side of the screen.
        GameObject first = Assert.Single(columns, c => c.transform.position.x > 0);
        Assert.InRange(first.transform.position.x, 4.9f, 5);
        Assert.InRange(first.transform.position.y, -2.6f, 2);
        Rigidbody2D body = first.GetComponent<Rigidbody2D>();
        Assert.Equal(-1.8f, body.velocity.x);

        // Placed above y 2 the column drifts down, and placed below -2.6 it drifts up, which keeps
        // the gap inside its range.
        first.transform.position = new Vector2(5, 2.1f);
        Do("wait 1");
        Assert.Equal(-0.9f, body.velocity.y);
        first.transform.position = new Vector2(5, -2.7f);
        Do("wait 1");
        Assert.Equal(0.9f, body.velocity.y);

        // the bird is kept up until the next column comes, 2 to 3 s after the first
        int frames = 3;
        // A click every 35 frames keeps the bird alive, and the count starts at 3 for the frames
        // already waited since the click; the 200 cap ends the loop if no column ever comes.
        while (frames < 200 && !columns.Any(c => c != first && c.transform.position.x > 0))
            Do(++frames % 35 == 0 ? "click" : "wait 1");
        Assert.InRange(frames, 120, 181);

        Die();
        // Death stops every column, including ones still in the pool.
        Assert.All(columns, c => Assert.Equal(Vector2.zero, c.GetComponent<Rigidbody2D>().velocity));
    }

    [Fact]
    public void GroundScrollsAndJumpsAhead()
    {
        Do("press play");
        GameObject ground = Find("ground");
        // Placed just right of -12, the ground passes it within one frame and jumps ahead to just
        // below 12.
        ground.transform.position = new Vector2(-11.99f, -4.5f);
        Do("click", "wait 1");
        Assert.Equal(-1.8f, ground.GetComponent<Rigidbody2D>().velocity.x);
        Assert.InRange(ground.transform.position.x, 11.9f, 12);
        ground.transform.position = new Vector2(0, -4.5f);

        Die();
        Assert.Equal(Vector2.zero, ground.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void FlyingThroughAGapScores()
    {
        Do("press play", "click", "wait 1");
        Vector3 bird = Find("Bird").transform.position;
        // A column half a unit ahead at the bird's height puts the bird inside the gap within ten
        // frames.
        Columns().First(c => c.transform.position.x > 0).transform.position = new Vector2(bird.x + 0.5f, bird.y);
        Do("wait 10");
        Assert.Equal("1", Text("ScoreText"));
        Assert.Contains("gameControl plays point", output.ToString());

        Die();
        // Points scored after death are ignored.
        GameControl.instance.BirdScored();
        Assert.Equal("1", Text("ScoreText"));
    }

    [Fact]
    public void HittingTheGroundEndsTheGame()
    {
        Do("press play", "click");
        // Calls BirdScored directly to reach 150 points without flying through columns.
        for (int i = 0; i < 150; i++)
            GameControl.instance.BirdScored();
        Die();
        Rigidbody2D bird = Find("Bird").GetComponent<Rigidbody2D>();
        Assert.True(bird.isKinematic && bird.velocity.y == 0);
        Assert.Contains("Bird trigger Die\nBird plays hit\nBird plays die", output.ToString());
        Assert.Equal(20, Find("GameOverImage").transform.localPosition.y);
        Assert.Equal(150, PlayerPrefs.GetInt("BestScore", 0));

        // more than 100 behind, the final score counts up by 10, then by 1; the new best follows
        Do("wait 1");
        // Traced: 10, 20, 30, 40 and 50 after five frames, then 51 on the sixth and 150 after 99
        // more frames.
        Assert.Equal("10", Text("finalScore"));
        Do("wait 5");
        Assert.Equal("51", Text("finalScore"));
        Do("wait 99");
        Assert.Equal("150", Text("finalScore"));
        Assert.False(Find("NewBest").activeSelf);
        Do("wait 1");
        Assert.Equal("10", Text("bestScore"));
        Assert.True(Find("NewBest").activeSelf);
        Do("wait 200");
        Assert.Equal("150", Text("bestScore"));
    }

    [Fact]
    public void MedalsShowByScore()
    {
        string[] medals = { "BronzeMedal", "SilverMedal", "GoldMedal", "PlatinumMedal" };
        // SingleOrDefault also fails the test if two medals show at once.
        foreach ((int score, string medal) in new[] { (9, null), (10, "BronzeMedal"), (29, "SilverMedal"), (30, "GoldMedal"), (40, "PlatinumMedal") })
        {
            Do("press play", "click");
            for (int i = 0; i < score; i++)
                GameControl.instance.BirdScored();
            Die();
            Assert.Equal(medal, medals.SingleOrDefault(m => Find(m).activeSelf));
            Do("press home");
        }
    }

    [Fact]
    public void EveryThirdGameOverShowsTheAd()
    {
        for (int game = 1; game <= 3; game++)
        {
            Do("press play", "click");
            Die();
            // The ad is logged on the third game over and not on the first two.
            Assert.Equal(game == 3, output.ToString().Contains("interstitial ad"));
            Do("press home");
        }
    }

    [Fact]
    public void GameOverPutsTheScoreIntoTheTopTen()
    {
        Do("type Ana", "press submit", "press play", "click");
        for (int i = 0; i < 5; i++)
            GameControl.instance.BirdScored();
        Die();
        // The new entry uses the saved id, the typed name and the final score.
        Assert.Equal(PlayerPrefs.GetString("UserId", "0") + " Ana 5", Assert.Single(Leaders()));
    }

    [Fact]
    public void TransactionReplacesOwnOrLowestEntryOnlyWhenHigher()
    {
        // Traced: A 5 replaces the lowest score 1, A 8 then replaces A's own 5, A 3 is ignored,
        // and B 1 is below the lowest (now 2), so it is ignored too.
        SetLeaders(1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
        Do("press play");
        GameControl.instance.AddScoreToLeaders("a", "A", 5);    // a new player above the lowest
        GameControl.instance.AddScoreToLeaders("a", "A", 8);    // the player's own entry lower
        GameControl.instance.AddScoreToLeaders("a", "A", 3);    // the player's own entry higher
        GameControl.instance.AddScoreToLeaders("b", "B", 1);    // a new player below the lowest
        // A replacing entry is removed from its old place and appended at the end, so the file is
        // not kept sorted.
        string[] expected = { "p2 n2 2", "p3 n3 3", "p4 n4 4", "p5 n5 5", "p6 n6 6", "p7 n7 7", "p8 n8 8", "p9 n9 9", "p10 n10 10", "a A 8" };
        Assert.Equal(expected, Leaders());

        // a Top that is not full takes any new player, and the player's own entry only when higher
        SetLeaders(4, 6);
        // The first 0 joins because the table is not full; the second is ignored because it is not
        // higher than A's own 0.
        GameControl.instance.AddScoreToLeaders("a", "A", 0);
        GameControl.instance.AddScoreToLeaders("a", "A", 0);
        // 5 beats p4's own 4, so the old entry is removed and the new one is appended.
        GameControl.instance.AddScoreToLeaders("p4", "n4", 5);
        Assert.Equal(new[] { "p6 n6 6", "a A 0", "p4 n4 5" }, Leaders());
    }

    [Fact]
    public void ScoresShowsTheTableSorted()
    {
        SetLeaders(3, 7, 0, 9, 1, 5, 2, 8, 4, 6);
        Do("press scores");
        // Stored out of order, the rows are shown from highest to lowest with ordinal labels.
        string[] expected = { "1ST 9 n9", "2ND 8 n8", "3RD 7 n7", "4TH 6 n6", "5TH 5 n5", "6TH 4 n4", "7TH 3 n3", "8TH 2 n2", "9TH 1 n1", "10TH 0 n0" };
        Assert.Equal(expected, Rows());
        Do("press close");
        Assert.False(Find("HighScoreTable").activeSelf);

        // fewer than ten stored: the empty slots are left out
        SetLeaders(3, 5);
        Program.Start(folder);
        Do("press scores");
        Assert.Equal(new[] { "1ST 5 n5", "2ND 3 n3" }, Rows());
    }
}
