using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameTests
{
    static void Load(string scene)
    {
        Game.Register();
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    static T Find<T>() => Object.FindObjectsOfType<T>().First();

    static string Text(string name) => Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.gameObject.name == name).text;

    static void Press(KeyCode key, int times = 1)
    {
        for (var i = 0; i < times; i++)
        {
            Input.Press(key);
            Engine.Step();
        }
    }

    [Fact]
    public void PowerNotchesSpeedTheTrainUp()
    {
        Load("SampleScene");
        Press(KeyCode.Z, 2);
        Assert.Equal("2", Text("Master"));
        Engine.Run(1);
        Assert.NotEqual("0km/h", Text("Speed"));
    }
}
