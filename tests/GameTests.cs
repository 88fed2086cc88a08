/*
 * xUnit checks of the game running on the stub engine. Each test loads a scene through
 * Game.Register, advances time with Engine.Step and Engine.Run, and presses keys one frame at a
 * time. It then reads back the active scene name, TextMeshPro texts found by object name, and
 * component fields. Loading removes every object of the previous scene, so tests do not see each
 * other's objects.
 */
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class, so the tests never share the engine's one scene at the same time.
public class GameTests
{
    /// <summary>
    /// LoadScene takes effect at the end of this Step, so the scene exists on return, but its Start
    /// messages run only on the next Step.
    /// </summary>
    static void Load(string scene)
    {
        Game.Register();
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    static T Find<T>() => Object.FindObjectsOfType<T>().First();

    static string Text(string name) => Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.gameObject.name == name).text;

    static double Speed() => double.Parse(Text("Speed").Replace("km/h", ""));

    /// <summary>
    /// One Step per press, since Step clears pressed keys every frame; each press is therefore seen
    /// exactly once.
    /// </summary>
    static void Press(KeyCode key, int times = 1)
    {
        for (var i = 0; i < times; i++)
        {
            Input.Press(key);
            Engine.Step();
        }
    }

    [Fact]
    public void StartButtonOpensTheTutorial()
    {
        Load("Start");
        Find<Start>().OnClickStartButton();
        Engine.Step();
        Assert.Equal("tutorial", SceneManager.activeScene);
    }

    [Fact]
    public void TutorialEndsInTheDrivingScene()
    {
        Load("tutorial");
        Engine.Run(3.1);
        Assert.Equal("SampleScene", SceneManager.activeScene);
    }

    [Fact]
    public void NotchesDriveTheSpeed()
    {
        Load("SampleScene");
        Press(KeyCode.Z, 2);
        Assert.Equal("2", Text("Master"));
        Engine.Run(1);
        Assert.True(Speed() > 0);
        // From notch 2, four presses are expected to stop at 5.
        Press(KeyCode.Z, 4);
        Assert.Equal("5", Text("Master"));
        Engine.Run(2);
        var speed = Speed();
        Press(KeyCode.Period);
        Assert.Equal("0", Text("Master"));
        Assert.Equal("1", Text("Brake"));
        Engine.Run(0.5);
        var train = Find<TrainControl>();
        // While braking, speeds must not rise in any of the next 60 frames.
        for (var i = 0; i < 60; i++)
        {
            var last = train.speeds;
            Engine.Step();
            Assert.True(train.speeds <= last);
        }
        Assert.True(Speed() < speed);
        Press(KeyCode.Period, 8);
        Assert.Equal("8", Text("Brake"));
        Press(KeyCode.Comma, 9);
        Assert.Equal("0", Text("Brake"));
        // Each Period sets one brake notch before the next key. Z is expected to clear it, and Q
        // to leave both handles at 0.
        Press(KeyCode.A);
        Assert.Equal("0", Text("Master"));
        Press(KeyCode.Period);
        Press(KeyCode.Z);
        Assert.Equal("0", Text("Brake"));
        Press(KeyCode.Period);
        Press(KeyCode.Q);
        Assert.Equal("0", Text("Master"));
        Assert.Equal("0", Text("Brake"));
    }

    [Fact]
    public void LimitsFollowTheCart()
    {
        Load("SampleScene");
        var cart = Find<CinemachineDollyCart>();
        // Setting m_Position moves the cart directly; one Step lets the scripts update the limit
        // texts for that spot.
        cart.m_Position = 300;
        Engine.Step();
        Assert.Equal("60km/h", Text("limiter"));
        Assert.Equal("20km/h", Text("next_limiter_GUI"));
        Assert.Equal("200m", Text("next_limiter_after_GUI"));
        cart.m_Position = 100;
        Engine.Step();
        Assert.Equal("70km/h", Text("limiter"));
    }

    [Fact]
    public void SpeedingCostsTenOnceAndRaisesThePitch()
    {
        Load("SampleScene");
        // At 520 speeding is expected to cost 10 only once: the score must still be 90 two seconds
        // later.
        Find<CinemachineDollyCart>().m_Position = 520;
        Press(KeyCode.Z, 5);
        Engine.Run(7);
        Assert.True(Speed() > 20);
        Assert.Equal("90", Text("now_score"));
        Engine.Run(2);
        Assert.Equal(90, Limit.score);
        var speeds = Find<TrainControl>().speeds;
        Engine.Step();
        // Pitch is compared with the speed read before the Step, to four decimal places.
        Assert.Equal(speeds / 100 * 3, Find<Limit>().GetComponent<AudioSource>().pitch, 4);
    }

    [Fact]
    public void StoppingAtThePlatformFinishesAndOverrunningCostsAHundred()
    {
        Load("SampleScene");
        Find<CinemachineDollyCart>().m_Position = 590;
        // Standing at 590, the switch to Finish is expected between 2.4 and 2.6 s. At 600 the stop
        // is an overrun costing 100, and at 595.5 under power speeding costs another 10.
        Engine.Run(2.4);
        Assert.Equal("SampleScene", SceneManager.activeScene);
        Engine.Run(0.2);
        Assert.Equal("Finish", SceneManager.activeScene);
        Assert.Equal(100, Limit.score);

        Load("SampleScene");
        Find<CinemachineDollyCart>().m_Position = 600;
        Engine.Run(2.4);
        Assert.Equal("0", Text("now_score"));
        Engine.Run(0.2);
        Assert.Equal("OverFinish", SceneManager.activeScene);
        Assert.Equal(0, Limit.score);

        Load("SampleScene");
        Find<CinemachineDollyCart>().m_Position = 595.5f;
        Press(KeyCode.Z, 5);
        Engine.Run(4);
        Assert.Equal("OverFinish", SceneManager.activeScene);
        Assert.Equal(-10, Limit.score);
    }

    [Fact]
    public void ScoreScreenShowsTheScoreThenReturnsToTheTitle()
    {
        // Limit.score is static, so it is set before the Finish scene shows it.
        Limit.score = 70;
        Load("Finish");
        Engine.Step();
        Assert.Equal("70", Text("Fin_Score"));
        Engine.Run(10);
        Assert.Equal("Start", SceneManager.activeScene);
    }

    [Fact]
    public void RailTrackBuildsRailsAndTies()
    {
        // OverFinish builds nothing, so this track is the only scripted object; its path is 10
        // long.
        Load("OverFinish");
        var track = new GameObject("Track");
        track.AddComponent<CinemachineSmoothPath>().m_Waypoints = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 10) };
        var mesh = track.AddComponent<MeshFilter>();
        var renderer = track.AddComponent<MeshRenderer>();
        var rail = track.AddComponent<RailroadTrack>();
        rail.tiePrefab = new GameObject("Tie");
        Engine.Step();
        Assert.NotNull(renderer.sharedMaterial);
        Assert.Equal(320, mesh.sharedMesh.vertices.Length);
        Assert.Equal(840, mesh.sharedMesh.triangles.Length);
        Assert.Equal(16, track.transform.childCount);
        // Ties sit 0.6 apart at 0, 0.6, … 9.0, which makes 16. A tieInterval of 1 gives 0 to 9,
        // which is 10, and 2 gives 5.
        Assert.All(Enumerable.Range(0, 16), i => Assert.Equal(i * 0.6f, track.transform.GetChild(i).position.z, 4));
        rail.tieInterval = 1;
        Engine.Step();
        Assert.Equal(10, track.transform.childCount);
        Application.isPlaying = false;
        try
        {
            rail.tieInterval = 2;
            Engine.Step();
            Assert.Equal(5, track.transform.childCount);
        }
        finally
        {
            // Restored in finally so that later tests run as playing even if an assert fails.
            Application.isPlaying = true;
        }
    }

    [Fact]
    public void RunningSoundFollowsTheCartsSpeed()
    {
        Load("SampleScene");
        Press(KeyCode.Z, 5);
        Engine.Run(5);
        Press(KeyCode.Q);
        Engine.Run(1);
        var cart = Find<CinemachineDollyCart>();
        var speed = cart.m_Speed;
        Engine.Step();
        Engine.Step();
        // A speed above 1 keeps the pitch check from passing while at rest; pitch is expected to
        // equal m_Speed to three places.
        Assert.True(speed > 1);
        Assert.Equal(speed, cart.GetComponent<AudioSource>().pitch, 3);
    }
}
