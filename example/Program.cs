// The host's part, as the Unity editor and player would do it: builds each scene as its scene file
// would hold it, wiring the game's classes, then drives frames from typed keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public static class Game
{
    /// <summary>
    /// Fills SceneManager.builders with one action per scene name. SceneManager.Load removes every
    /// object before it calls one, so each action builds its scene from nothing. Calling Register
    /// again only overwrites the same five keys.
    /// </summary>
    public static void Register()
    {
        SceneManager.builders["Start"] = () => new GameObject("StartButton").AddComponent<Start>();
        SceneManager.builders["tutorial"] = () =>
        {
            var video = new GameObject("Video").AddComponent<VideoPlayer>();
            // Clip length in seconds: the video stub raises loopPointReached once this much engine
            // time has passed since Play.
            video.length = 3;
            var tutorial = new GameObject("Tutorial").AddComponent<tutorial>();
            // The field is not public, so it is set by reflection. If it is renamed in tutorial,
            // GetField gives null and this line throws at run time, not at compile time.
            typeof(tutorial).GetField("videoPlayer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tutorial, video);
        };
        SceneManager.builders["SampleScene"] = () =>
        {
            var track = new GameObject("Track");
            var path = track.AddComponent<CinemachineSmoothPath>();
            // Two straight segments: 400 along z, then from (0,0,400) to (180,0,640), which is
            // sqrt(180²+240²) = 300 long. The open path is therefore 700 long, and the cart's
            // position is clamped to 0..700.
            path.m_Waypoints = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 400), new Vector3(180, 0, 640) };
            track.AddComponent<MeshFilter>();
            track.AddComponent<MeshRenderer>();
            track.AddComponent<RailroadTrack>().tiePrefab = new GameObject("Tie");
            var cart = new GameObject("Cart");
            var dollyCart = cart.AddComponent<CinemachineDollyCart>();
            dollyCart.m_Path = path;
            cart.AddComponent<Rigidbody>();
            cart.AddComponent<AudioSource>();
            cart.AddComponent<RunningSound>();
            var train = new GameObject("Train");
            var control = train.AddComponent<TrainControl>();
            var limit = train.AddComponent<Limit>();
            train.AddComponent<AudioSource>();
            // The Train object has no cart of its own; TrainControl and Limit both hold the Cart
            // object's dolly cart.
            control.DollyCart = limit.DollyCart = dollyCart;
            limit.TrainControl = control;
            control.Hari = new GameObject("Hari").AddComponent<RawImage>();
            control.Brake = Text("Brake");
            control.Master = Text("Master");
            control.Speed = Text("Speed");
            limit.limiter = Text("limiter");
            limit.next_limiter_GUI = Text("next_limiter_GUI");
            limit.next_limiter_after_GUI = Text("next_limiter_after_GUI");
            limit.now_score = Text("now_score");
        };
        SceneManager.builders["Finish"] = () => new GameObject("Finish").AddComponent<Finish>().Fin_Score = Text("Fin_Score");
        SceneManager.builders["OverFinish"] = () => { };
    }

    /// <summary>
    /// Each text gets its own object, named after the field it fills, so Status and the tests can
    /// find it by that name.
    /// </summary>
    static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Builds one status line: the scene name, then every text as name=value. Only when a
    /// RailroadTrack exists does it add the cart position, each audio source's pitch, the rail mesh
    /// size and the tie count.
    /// </summary>
    static string Status()
    {
        var parts = new List<string> { SceneManager.activeScene };
        parts.AddRange(Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.gameObject.name + "=" + t.text));
        var track = Object.FindObjectsOfType<RailroadTrack>().FirstOrDefault();
        if (track != null)
        {
            var mesh = track.GetComponent<MeshFilter>().sharedMesh;
            parts.Add("position=" + Object.FindObjectsOfType<CinemachineDollyCart>()[0].m_Position.ToString("0.00", CultureInfo.InvariantCulture));
            parts.Add("pitch=" + string.Join(",", Object.FindObjectsOfType<AudioSource>().Select(a => a.pitch.ToString("0.00", CultureInfo.InvariantCulture))));
            // triangles holds three indices per triangle. Before the track has built a mesh, mesh
            // is null and both counts print empty.
            parts.Add($"rail={mesh?.vertices.Length} vertices,{mesh?.triangles.Length / 3} triangles");
            parts.Add("ties=" + track.transform.childCount);
        }
        return string.Join(" ", parts);
    }

    static void Main()
    {
        Register();
        // LoadScene only records the name; this Step loads the scene at its end, and the scene's
        // Start messages run on the next Step.
        SceneManager.LoadScene("Start");
        Engine.Step();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            foreach (var token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // click acts only while a Start button exists. Otherwise it is neither a number
                // nor a KeyCode, so it is reported as unknown.
                if (token == "click" && Object.FindObjectsOfType<Start>().FirstOrDefault() is Start button)
                {
                    button.OnClickStartButton();
                    Engine.Step();
                }
                else if (double.TryParse(token, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var seconds))
                    Engine.Run(seconds);
                else if (Enum.TryParse<KeyCode>(token, true, out var key))
                {
                    Input.Press(key);
                    Engine.Step();
                }
                else
                    Console.WriteLine("unknown token: " + token);
            }
            Console.WriteLine(Status());
        }
    }
}
