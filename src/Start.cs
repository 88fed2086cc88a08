/*
 * Loads the tutorial scene when OnClickStartButton is called, such as by a button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class Start : MonoBehaviour
{
    public void OnClickStartButton()
    {
      SceneManager.LoadScene("tutorial");
    }
}
