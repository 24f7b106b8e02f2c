/*
 * Turns the object about its Y axis at a constant rate toward a target angle: FlopCLose heads for
 * 90 degrees and FlopOpen heads back to 0, each taking the given time. Update steps the rotation
 * each frame while running, then snaps exactly to the target and stops once within tolerance.
 */
using UnityEngine;
using System;

public class FlopEffect : MonoBehaviour
{
    bool isRunning;

    float desDegree;
    float fSpeed=1;
    

    void Awake()
    {
        transform.Rotate(0, 0, 0);
        transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        if (!isRunning)
        {
            return;
        }

        if (isCatch())
        {
            transform.rotation = Quaternion.Euler(0, desDegree, 0);
            isRunning = false;
        }
        else
        {
            transform.Rotate(0f, Time.deltaTime * fSpeed, 0);
        }
    }

    static float catchValue = 1;
    bool isCatch()
    {
        bool isCatch = false;
        // The tolerance is the larger of catchValue and this frame's step, so a large step cannot
        // jump past the target without being caught.
        if (Math.Abs(desDegree - transform.eulerAngles.y) <= Math.Max(catchValue, Math.Abs(Time.deltaTime * fSpeed)))
        {
            isCatch = true;
        }
        return isCatch;
    }

    public void FlopCLose(float time)
    {
        // Rate in degrees per second, e.g. time 0.5 gives 180.
        fSpeed = 90/time;
        desDegree = 90;
        isRunning = true;
    }

    public void FlopOpen(float time)
    {
        fSpeed = -90 / time;
        desDegree = 0;
        isRunning = true;
    }
}
