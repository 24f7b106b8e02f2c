/*
 * Keeps the names of running animations in a set. Each Set call sets Application.targetFrameRate
 * to 60 while the set holds any name, and to 30 once it is empty. Duplicate names count once, so
 * one Default call ends a name however often it was started.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 有动画时提高帧率, 所有动画结束后恢复默认帧率
/// </summary>
public static class FPS
{
    public enum _Type
    {
        Default,
        Animation,
    }

    const int defaultFrameRate = 30;
    const int animationFrameRate = 60;

    static HashSet<string> animations = new HashSet<string>();

    public static void Set(string name, _Type type)
    {
        if (type == _Type.Animation)
        {
            animations.Add(name);
        }
        else
        {
            animations.Remove(name);
        }
        Application.targetFrameRate = animations.Count > 0 ? animationFrameRate : defaultFrameRate;
    }

    public static int Get()
    {
        return Application.targetFrameRate;
    }
}
