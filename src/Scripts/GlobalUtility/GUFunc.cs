/*
 * Static helpers for "mm:ss" time text, fixed-decimal text, index lists and UI font scaling.
 * InitFontSize must run before ChangeFontSize, because ChangeFontSize multiplies by the scale that
 * InitFontSize stores in GUConfig.scaleFontSizeV3.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace GlobalUtility
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public static class GUFunc
    {
        /// <summary>
        /// 秒数转成计时文本 "mm:ss"(分钟不进位到小时)
        /// </summary>
        public static string SecondToTime(int second)
        {
            // Minutes are not carried into hours, so 3725 seconds gives "62:05".
            return string.Format("{0:D2}:{1:D2}", second / 60, second % 60);
        }

        /// <summary>
        /// 计时文本转成秒数, SecondToTime 的逆运算
        /// </summary>
        public static int TimeToSecond(string time)
        {
            int second = 0;
            string[] parts = time.Split(':');
            for (int i = 0; i < parts.Length; i++)
            {
                // Each ':'-separated part multiplies the running total by 60 before adding itself,
                // so "62:05" gives 62*60+5 = 3725 and "1:02:03" gives 3723. A part that is not an
                // integer makes Convert.ToInt32 throw.
                second = second * 60 + Convert.ToInt32(parts[i]);
            }
            return second;
        }

        /// <summary>
        /// 保留count位小数
        /// </summary>
        public static string GetFloatDotCount(float value, int count)
        {
            // The "F" format rounds to count decimals in the current culture, so 3.14159 with 2
            // gives "3.14".
            return value.ToString("F" + count);
        }

        /// <summary>
        /// 0..n-1 的列表, 调用者从中随机取出并按位置移除
        /// </summary>
        public static List<int> GetRandomNumbers(int n)
        {
            // Nothing here is random: n of 4 gives [0,1,2,3], and n of 0 or less gives an empty
            // list.
            List<int> list = new List<int>();
            for (int i = 0; i < n; i++)
            {
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// 按屏幕宽度(参考720)计算字体缩放
        /// </summary>
        public static void InitFontSize()
        {
            // The scale is relative to a 720-pixel-wide screen, so a width of 1080 gives 1.5 on x
            // and y.
            float scale = Screen.width / 720f;
            GUConfig.scaleFontSizeV3 = new Vector3(scale, scale, 1);
        }

        /// <summary>
        /// 按缩放改变对象下所有Text的字体大小
        /// </summary>
        public static void ChangeFontSize(GameObject go)
        {
            Text[] texts = go.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                // Inactive children are included. The cast truncates, so size 25 at scale 1.5
                // becomes 37, and a second call on the same object scales again.
                texts[i].fontSize = (int)(texts[i].fontSize * GUConfig.scaleFontSizeV3.x);
            }
        }
    }
}
