/*
 * Hooks the video player's end-of-playback event before starting playback, and loads SampleScene
 * when the video reaches its end.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class tutorial : MonoBehaviour
{
    //ビデオ再生コード
    [SerializeField] private VideoPlayer videoPlayer;
    void Start()
    {
        videoPlayer.loopPointReached += LoopPointReached;
        videoPlayer.Play();
    }

    public void LoopPointReached(VideoPlayer vp)
    {
      SceneManager.LoadScene("SampleScene");
    }
}
