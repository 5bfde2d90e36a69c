/*
 * Swings an object about its z axis between plus and minus its starting tilt, fastest near upright
 * and slowest near the limits.
 */
using System;
using UnityEngine;
public class AutoDangle : MonoBehaviour
{
    public float maxAngle;
    public float speed;
    float direction;
    
    void Awake()
    {
        maxAngle = Mathf.Abs(transform.localEulerAngles.z);
        if (maxAngle > 180)
        {
            maxAngle = 360 - maxAngle;
        }
        if (transform.localEulerAngles.z > 0)
        {
            direction = -1f;
        }
        else
        {
            direction = 1f;
        }
    }


	void Update () 
    {
        if (maxAngle == 0)
        {
            return;
        }
        float angle;
        angle = Mathf.Abs(transform.localEulerAngles.z);
        if (angle > 180)
        {
            angle = 360 - angle;
        }
        angle = Mathf.Abs(angle / maxAngle);
        // angle is the tilt as a fraction of maxAngle, so the speed factor runs from cos(0)+0.1 =
        // 1.1 upright to cos(π/2)+0.1 = 0.1 at the limit: slowing, never stopping.
        float cosine = Mathf.Cos(angle * (float)Math.PI / 2) + 0.1f;

        transform.Rotate(0,0, cosine * speed * direction * Time.deltaTime);
        
        angle = Mathf.Abs(transform.localEulerAngles.z);
        if (angle > 180)
        {
            angle = 360 - angle;
        }
        angle = Mathf.Abs(angle / maxAngle);
        // Past the limit the direction flips and the same step is applied backwards.
        if (angle > 1) 
        {
            direction *= -1f;

            transform.Rotate(0,0, cosine * speed * direction * Time.deltaTime);
        }
	
	}
}
