/*
 * Shows Limit.score in the score text when this component starts, then loads the Start scene ten
 * seconds later through Invoke.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class Finish : MonoBehaviour
{
    //スコアを表示するテキスト
    public TextMeshProUGUI Fin_Score;
    
    void Start()
    {
        Fin_Score.text = Limit.score.ToString();
        Invoke("ChangeScene", 10.0f);
    }

    void Update()
    {
        
    }
   
    void ChangeScene(){
        SceneManager.LoadScene("Start");
    }
}
