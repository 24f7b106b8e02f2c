using System.Collections.Generic;

/// <summary>
/// 入门学习的内容: 视频和文字问答
/// </summary>
[System.Serializable]
public class IntroStudyData
{
    public List<VoiceStudyData> voiceStudyData = new List<VoiceStudyData>();
    public List<TextAskData> textAskData = new List<TextAskData>();
}

/// <summary>
/// 视频学习条目
/// </summary>
[System.Serializable]
public class VoiceStudyData
{
    public int idx;         //列表中的序号
    public string lable;    //显示的名字
}

/// <summary>
/// 文字问答条目
/// </summary>
[System.Serializable]
public class TextAskData
{
    public int idx;         //列表中的序号
    public string lable;    //显示的名字
}
