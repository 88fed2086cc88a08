using Cinemachine;
using UnityEngine;
using TMPro;

/// <summary>
/// Sets the audio pitch from this rigidbody's speed every physics step.
/// </summary>
public class RunningSound : MonoBehaviour
{
    
    GameObject player;
    private float speed;
    private float moveHorizontal;
    private float moveVertical;
    /// <summary>
    /// Linear remap of mainValue from the input range to the output range; it divides by zero if
    /// both input bounds are equal.
    /// </summary>
    float mapValue(float mainValue = 0, float inValueMin = 0.2f, float inValueMax = 20.0f, float outValueMin = 0.2f, float outValueMax = 20.0f)
    {
        return (mainValue - inValueMin) * (outValueMax - outValueMin) / (inValueMax - inValueMin) + outValueMin;
    }
    private void Awake()
    {
        if (Input.GetKey(KeyCode.W))
        {
            this.moveHorizontal++;
        }
        if (Input.GetKey(KeyCode.S))
        {
            this.moveVertical++;
        }
        var move = new Vector3(-this.moveHorizontal, 0, -this.moveVertical) * (this.speed / 15);
    }

    void FixedUpdate()
    {

        var velocity = GetComponent<Rigidbody>().velocity.magnitude;
        // With equal input and output ranges the pitch equals the velocity magnitude.
        var pitch = mapValue(velocity, 0, 200, 0, 200);
        
        GetComponent<AudioSource>().pitch = pitch;
        Debug.Log("Pitch: " + pitch.ToString());
    }
}
