/*
 * Turns key presses into a power notch master_c of 0–5 and a brake notch brake_c of 0–8, and
 * derives the speed from them one step at a time. Each Update starts Speed_Cnt if no step is
 * pending; the step changes the speed, waits, then writes speeds back and sets the dolly cart's
 * speed. Update also shows both notches, the speed rounded down, and a needle turned -1.641
 * degrees per km/h, so 60 km/h gives -98.46. Limit reads speeds.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrainControl : MonoBehaviour
{
    //マスコンとブレーキの段数
    public float master_c;
    public float brake_c;
    //速度
    public double speeds; 
    public double speed_true;
    // Set while a Speed_Cnt step is waiting to write its speed back.
    bool stepping;
    
    public CinemachineDollyCart DollyCart;

    //それぞれのGUI
    public RawImage Hari;
    public TextMeshProUGUI Brake;
    public TextMeshProUGUI Master;
    public TextMeshProUGUI Speed;

    void Start()
    {
        master_c = 0;
        brake_c = 0;
        speeds = 0;
    }

    void Update()
    {
        //それぞれのキーが押されたら制御
        if (Input.GetKeyDown(KeyCode.A) && master_c != 0){
            // Power and brake are exclusive: moving either lever zeroes the other, so A and Z also
            // release the brake.
            brake_c = 0;
            master_c--;
        }
        if (Input.GetKeyDown(KeyCode.Z) && master_c != 5){
            brake_c = 0;
            master_c++;
        }
        if (Input.GetKeyDown(KeyCode.Comma) && brake_c != 0){
            master_c = 0;
            brake_c--;
        }
        if(Input.GetKeyDown(KeyCode.Period) && brake_c != 8){
            master_c = 0;
            brake_c++;
        }
        if (Input.GetKeyDown(KeyCode.Q)){
            master_c = 0;
            brake_c = 0;
        }

        //変数の値をCoroutineに送る
        if (!stepping){
            // The flag is set before StartCoroutine because a step that never yields runs to its
            // end inside that call and clears it again.
            stepping = true;
            StartCoroutine(Speed_Cnt(speeds,master_c,brake_c));
        }
        
        //値を元に針を回転させる 
        Hari.transform.rotation = Quaternion.Euler(0, 0, (float)(-1.641 * speeds));
        Brake.text = brake_c.ToString();
        Master.text = master_c.ToString();
        Speed.text = Math.Floor(speeds).ToString() + "km/h";
    }

    /// <summary>
    /// Each call applies one step to the speed passed in and writes it back after its wait; the
    /// next starts only then, so no step overwrites another.
    /// </summary>
    public IEnumerator Speed_Cnt(double speed, float master_c, float brake_c)
    {
        // Braking always zeroes master_c, so every brake step first takes this 0.05 coast with its
        // 0.3 s wait; brake 8 from 60 removes 1.17 over about 0.315 s.
        if (master_c == 0){
          if (0.05 <= speed) {
             speed = speed-0.05;
             yield return new WaitForSeconds(0.30f);
          }else{
             speed = 0;
          }
        }
        //マスコン１
        if (master_c == 1){
          // Each power notch stops adding at its ceiling, 40 for notch 1 and 55, 60 and 70 for
          // notches 2 to 4; there no branch yields and the speed comes back unchanged.
          if (speed < 35) {
            speed = speed+0.16;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 40){
            speed = speed+0.13;
            yield return new WaitForSeconds(0.05f); 
          }
        }

        //マスコン２
        if (master_c == 2){
            if (speed < 40) {
            speed = speed+0.17;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 55){
            speed = speed+0.14;
            yield return new WaitForSeconds(0.05f); 
          }
        }

        //マスコン３
        if (master_c == 3){
            if (speed < 45) {
            speed = speed+0.21;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 60){
            speed = speed+0.16;
            yield return new WaitForSeconds(0.05f); 
          }
        }

        //マスコン４
        if (master_c == 4){
            if (speed < 50) {
            speed = speed+0.25;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 70){
            speed = speed+0.17;
            yield return new WaitForSeconds(0.05f); 
          }
        }

        //マスコン５
        if (master_c == 5){
          // Notch 5 has no ceiling; below 55 it adds 0.29 per 0.05 s, roughly 5.8 km/h per second
          // before frame time.
          if (speed < 55) {
            speed = speed+0.29;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 100) {
            speed = speed+0.18;
            yield return new WaitForSeconds(0.05f);
          }else if (speed < 110){
            speed = speed+0.11;
            yield return new WaitForSeconds(0.05f); 
          }else{
            speed = speed+0.09;
            yield return new WaitForSeconds(0.05f); 
          }
        }

        //ブレーキ1
        if(brake_c == 1){
          // Brake notches remove more per wait as they rise: notch 1 is 0.48 per 0.064 s, notch 6
          // is 1.68 per 0.05 s.
          if (0.05 <= speed){
            speed = speed-0.48;
            yield return new WaitForSeconds(0.064f);
          }
        }

        //ブレーキ2
        if(brake_c == 2){
          if (0.05 <= speed) {
            speed = speed-0.80;
            yield return new WaitForSeconds(0.061f);
          } 
        }

        //ブレーキ3
        if(brake_c == 3){
          if (0.05 <= speed){
            speed -= 0.96;
            yield return new WaitForSeconds(0.060f);
          }
        }

        //ブレーキ4
        if(brake_c == 4){
          if (0.05 <= speed){
            speed -= 1.20;
            yield return new WaitForSeconds(0.058f);
          }
        }

        //ブレーキ5
        if(brake_c == 5){
          if (0.05 <= speed) {
            speed -= 1.44;
            yield return new WaitForSeconds(0.056f);
          }
        }

        //ブレーキ6
        if(brake_c == 6){
          if (0.05 <= speed) {
            speed -= 1.68;
            yield return new WaitForSeconds(0.05f);
          } 
        }
        
        //ブレーキ7
        if(brake_c == 7){
          // Notches 7 and 8 remove less per step than notch 6 but wait far shorter, so they cut
          // speed faster per second of waiting.
          if (0.05 <= speed) {
            speed -= 0.96;
            yield return new WaitForSeconds(0.02f);
          }
        }

        //ブレーキ8
        if(brake_c == 8){
          if (0.05 <= speed) {
            speed -= 1.12;
            yield return new WaitForSeconds(0.015f);
          }
        }

        //ブレーキ9
        if(brake_c == 9){
          if (0.05 <= speed) {
            speed -= 0.72;
            yield return new WaitForSeconds(0.01f);
          }
        }

        //最後に変数に戻す
        speeds = (float)speed;
        // Clearing the flag lets the next Update start a fresh step with the notches current then;
        // changes made during the wait reach only that next step.
        stepping = false;

        //本来の速度では早すぎるのでゆっくりにする
        speed_true = (float)(speed) * 0.3;
        // The cart moves at 0.3 of the shown speed, so 60 becomes 18.
        DollyCart.m_Speed = (float)speed_true;
    }
}
