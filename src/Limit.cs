/*
 * Reads the cart's position along the track each frame, picks the speed limit for the section it
 * is in, and shows that limit, the next one and the metres left to it. Going over the limit
 * against TrainControl.speeds costs 10 points per episode. Stopping between 585 and 595 loads
 * Finish, while passing 596 costs 100 points once and loads OverFinish. score is static, so Finish
 * can read it after the scene changes.
 */
using Cinemachine;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class Limit : MonoBehaviour
{
    //CartとTrainControlのコード
    public CinemachineDollyCart DollyCart;
    public TrainControl TrainControl;

    //それぞれのGUI
    public TextMeshProUGUI limiter;
    public TextMeshProUGUI next_limiter_GUI;
    public TextMeshProUGUI next_limiter_after_GUI;
    public TextMeshProUGUI now_score;

    //今現在の地点と、基準となる速度、基準の変更
    public float now;
    public float most_limit;
    public float now_limit;
    public float next_limiter;
    //次の次の基準の地点，もしくは停止
    public float next_limiter_start;

    //スコア
    public static float score;

    //スピード超過したかどうか
    public bool i;
    // Whether the overrun past 596 has been deducted.
    public bool over;

    //ゲームスタート
    void Start()
    {
        //今現在0
        //基準は（速度制限の見えているものを参照）
        now = 0;
        most_limit = 70;
        
        //次の基準をセット
        next_limiter = 30;
        next_limiter_start = 30;
        
        //基準を最も高いものへ
        now_limit = most_limit;

        //速度制限を文字で表示
        limiter.text = most_limit.ToString() + "km/h";

        //スコア初期値
        score = 100;
    }

    /// <summary>
    /// Section bounds are strict, so at exactly 75 the limit falls back to 70. The next-limit
    /// fields change only inside a section, so after leaving the first one, at now = 100 the
    /// display still shows 60 km/h in floor(285 - 100) = 185 m.
    /// </summary>
    void Update()
    {
        //今現在地をカート（列車）から参照する
        now = DollyCart.m_Position;
        
        //今は第１基準
        if(75 > now && now > 30)
        {
          //基準をセット
          now_limit = 30;
          next_limiter = 60;
          next_limiter_start = 285;
        }

        //次の基準
        else if(390 > now && now > 285)
        {
          //基準をセット
          now_limit = 60;
          next_limiter = 20;
          next_limiter_start = 500;
        }
        //最後の基準
        else if(590 > now && now > 500)
        {
          //基準をセット
          now_limit = 20;
          next_limiter = 0;
          next_limiter_start = 590;
        }
        //停止標識
        else if(600 > now && now > 590)
        {
          now_limit = 0;
        }

        //基準区間の外では、最も高い基準にて
        else{
          now_limit = most_limit;
        }

        //速度制限を文字で表示
        limiter.text = now_limit.ToString() + "km/h";
        //次の基準とそれまでの差を文字で表示
        next_limiter_GUI.text = next_limiter.ToString() + "km/h";
        next_limiter_after_GUI.text = Math.Floor(next_limiter_start - now).ToString() + "m";


        //超過したかどうか
        if(now_limit < TrainControl.speeds)
        {
          //スコア計算
          if(!this.i) {
            // The flag i allows one deduction per episode: staying over costs 10 once, and
            // dropping to the limit then exceeding it again costs another 10.
            score -= 10f;
            now_score.text = score.ToString();
          }
          this.i = true;
        }
        else
        {
         this.i = false;
        }
        
        //停止したら
        if(now >= 585 && now <= 595 && 0 == TrainControl.speeds)
        {
          // Only a speed of exactly 0 counts as stopped here.
          Invoke("DelayMethod",2.5f);
        }else if(now > 596)
        {
          //スコアから大幅に減点→0に
          // Costs 100 once, whether or not the train was speeding.
          if(!this.over) {
            score -= 100f;
            now_score.text = score.ToString();
            this.over = true;
          }
          Invoke("OverDelayMethod",2.5f);
        }
        
        // Pitch scales with speed: 50 km/h gives 50 / 100 * 3 = 1.5.
        GetComponent<AudioSource>().pitch = (float)(TrainControl.speeds / 100 * 3);
    }

    public void DelayMethod ()
    {
      // 2.5秒後に実行する処理
      // Finishシーンへ
      SceneManager.LoadScene("Finish");
    }
    
    public void OverDelayMethod ()
    {
      // 2.5秒後に実行する処理
      // OverFinishシーンへ
      SceneManager.LoadScene("OverFinish");
    }
}
