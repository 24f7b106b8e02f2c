/*
 * Fixed file paths under the persistent data folder: one code set file per CodeMaker.CodeType, and
 * one each for memory palaces, usage data, games and intelligence modules. Also holds the image
 * cloud base address. Every value is computed once, when the class is first used.
 */
using UnityEngine;
using System.Collections.Generic;
using Codes;

/// <summary>
/// 用户数据文件的路径(persistentDataPath下)和图片云的地址
/// </summary>
public class AppConfig
{
    /// <summary>
    /// Each of the five CodeType values has an entry, so a lookup by any of them succeeds.
    /// </summary>
    public static readonly Dictionary<CodeMaker.CodeType, string> DicCodeGroupSetPath = new Dictionary<CodeMaker.CodeType, string>()
    {
        { CodeMaker.CodeType.Number, Application.persistentDataPath + "/CodeGroupSet_Number.xml.bytes" },
        { CodeMaker.CodeType.Poker, Application.persistentDataPath + "/CodeGroupSet_Poker.xml.bytes" },
        { CodeMaker.CodeType.Letter, Application.persistentDataPath + "/CodeGroupSet_Letter.xml.bytes" },
        { CodeMaker.CodeType.Mahjong, Application.persistentDataPath + "/CodeGroupSet_Mahjong.xml.bytes" },
        { CodeMaker.CodeType.Custom, Application.persistentDataPath + "/CodeGroupSet_Custom.xml.bytes" },
    };

    public static readonly string MemPalaceSetPath = Application.persistentDataPath + "/MemPalaceSets.xml.bytes";

    public static readonly string GUDataSetsPath = Application.persistentDataPath + "/GUDataSets.xml.bytes";

    public static readonly string GamesSetsPath = Application.persistentDataPath + "/GamesSets.xml.bytes";

    public static readonly string IntellModuleSetsPath = Application.persistentDataPath + "/IntellModuleSets.xml.bytes";

    public static readonly string ImageCloudUrl = "http://res.launcher.example/res/image/";
}
