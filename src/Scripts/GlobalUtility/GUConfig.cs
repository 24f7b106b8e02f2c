/*
 * Shared static settings: the set of config file names already loaded, the font scale vector, and
 * the poker card data. Static fields initialize in textual order, so pokerKinds and pokerNumbers
 * are filled before CreatePokerChoice reads them for pokerChoice.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GlobalUtility
{
    /// <summary>
    /// 公用配置
    /// </summary>
    public static class GUConfig
    {
        /// <summary>
        /// 已经加载过的配置文件名
        /// </summary>
        public static HashSet<string> hasLoadSet = new HashSet<string>();

        /// <summary>
        /// 字体缩放(屏幕宽度/720)
        /// </summary>
        public static Vector3 scaleFontSizeV3 = Vector3.one;

        /// <summary>
        /// 扑克花色: 黑桃 红桃 梅花 方块
        /// </summary>
        public static string[] pokerKinds = new string[] { "♠", "♥", "♣", "♦" };

        /// <summary>
        /// 扑克点数("1"表示10, 每张牌都是花色+一个字符)
        /// </summary>
        public static string[] pokerNumbers = new string[] { "A", "2", "3", "4", "5", "6", "7", "8", "9", "1", "J", "Q", "K" };

        /// <summary>
        /// 一副牌(花色+点数)
        /// </summary>
        public static string[] pokerChoice = CreatePokerChoice();

        /// <summary>
        /// 花色对应的颜色
        /// </summary>
        public static Dictionary<string, string> sdicKindColour = new Dictionary<string, string>()
        {
            { "♠", "black" },
            { "♥", "red" },
            { "♣", "black" },
            { "♦", "red" },
        };

        static string[] CreatePokerChoice()
        {
            string[] choice = new string[pokerKinds.Length * pokerNumbers.Length];
            for (int i = 0; i < pokerKinds.Length; i++)
            {
                for (int j = 0; j < pokerNumbers.Length; j++)
                {
                    // Kind-major layout with index = kind*13 + number: index 14 is kind 1 "♥" with
                    // number 1 "2", giving "♥2"; 52 cards in all.
                    choice[i * pokerNumbers.Length + j] = pokerKinds[i] + pokerNumbers[j];
                }
            }
            return choice;
        }
    }
}
