/*
 * Builds typed learning-module settings from XML route files and keeps them in static lookup
 * tables keyed by guid. LoadNeed loads each named file once, and Load reads it in three passes:
 * Line children become config objects, then the General colors and tags are read, then Map nodes
 * are read. Each Line child's element name picks a subclass through NewString. Load sets the
 * shared attributes and then calls Init for the subclass-specific ones. After each load,
 * CalculateFinishs marks each line finished or not by asking its configs, which read stored
 * progress from IntellModuleSets.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

namespace xmlSets{
/// <summary>
/// Shared fields for every module config; Load fills guid, name, desc and tag before calling Init,
/// so subclasses can use name in their log messages.
/// </summary>
public class IMCfgBase
{
    public string guid;
    public string name;
    public string desc;
    public string tag;
    public bool finish = false;

    /// <summary>
    /// Max acts as the result for the base type; each subclass returns its own kind.
    /// </summary>
    public virtual IMConfigType GetConfigType(){
        return IMConfigType.Max;
    }

    /// <summary>
    /// The base type reads no extra attributes; subclasses override this to parse their own.
    /// </summary>
    public virtual void Init(XmlNode node){
    }

    /// <summary>
    /// Once finish is true it stays true, so later calls skip the progress lookup. Any positive
    /// stored value for this guid counts as done.
    /// </summary>
    public virtual bool IsFinish(){
        if(finish){
            return true;
        }
        if(IntellModuleSets.Get(guid) > 0 ){
           return finish = true;
        }
        return false;
    }

    /// <summary>
    /// Maps a Line child element name to a new config instance. Any other name returns null, and
    /// Load skips that element, so unknown child elements are ignored.
    /// </summary>
    public static IMCfgBase NewString(string str){
        switch(str){
            case "Video":
                return new IMCfgVideo();
            case "Exam":
                return new IMCfgExam();
            case "KnowCodes":
                return new IMCfgKnowCodes();
            case "NumbersMemory":
                return new IMCfgNumbersMemory();
            case "PokerMemory":
                return new IMCfgPokerMemory();
            case "PIMemory":
                return new IMCfgPIMemory();
            case "PhoneNumber":
                return new IMCfgPhoneNumber();
            case "ClassicsMemory":
                return new IMCfgClassicsMemory();
            case "HtmlView":
                return new IMCfgHtmlView();
            case "PositionMemory":
                return new IMCfgPositionMemory();
        }
        return null;
    }
}

public class IMCfgVideo : IMCfgBase{
    public string url;
    public float time;

    public override IMConfigType GetConfigType(){
        return IMConfigType.Video;
    }

    /// <summary>
    /// Both attributes are required. time is parsed as a float and is the amount of stored progress
    /// needed to finish.
    /// </summary>
    public override void Init(XmlNode node){
        url = node.Attributes["url"].Value;
        time = Convert.ToSingle(node.Attributes["time"].Value);   
    }

    /// <summary>
    /// Finished once the stored progress reaches time. For example, with time 60, a stored value of
    /// 59 is not finished and 60 is.
    /// </summary>
    public override bool IsFinish(){
        if(finish){
            return true;
        }
        if(IntellModuleSets.Get(guid) >= time ){
           return finish = true;
        }
        return false;
    }

    /// <summary>
    /// Gives progress as a whole percentage, capped at 100 and truncated. For example, progress 30
    /// of time 60 gives 0.5, which becomes 50, and progress 90 of 60 is clamped to 100.
    /// </summary>
    public int GetCompletion(){
        float percent = IntellModuleSets.Get(guid)/time;
        if(percent>1){
            percent = 1;
        }
        return (int)(percent*100);
    }
}

public class IMCfgExam : IMCfgBase{
    public class Test{
        public string quest;
        public string[] answer;
        public string[] right;        
    }
    public List<Test> listTest = new List<Test>();

    public override IMConfigType GetConfigType(){
        return IMConfigType.Exam;
    }

    /// <summary>
    /// Only child elements named Test become questions; any other child is skipped. Questions keep
    /// their document order.
    /// </summary>
    public override void Init(XmlNode node){
        for(int i=0;i<node.ChildNodes.Count;i++){
            XmlNode nodeTest = node.ChildNodes[i];
            if(nodeTest.Name != "Test"){
                continue;
            }
            Test test = new Test();
            test.quest = nodeTest.Attributes["quest"].Value;
            string strAnswer = nodeTest.Attributes["answer"].Value;
            // Answer options are separated by '|', so "A|B|C" gives three options.
            test.answer = strAnswer.Split('|');
            if(nodeTest.Attributes["right"] != null){
                test.right = nodeTest.Attributes["right"].Value.Split('|');   
            }else{
                // With no right attribute, the default is four entries with only the first marked
                // "1".
                test.right = new string[]{"1","0","0","0"};
            }
            listTest.Add(test);
        }
    }
}

public class IMCfgKnowCodes : IMCfgBase{
    public string groupid;
    /// <summary>
    /// codes holds the labels built by Init. It stays null when the node has no codes attribute.
    /// </summary>
    public string[] codes; //number:(all|0-100)  poker:(1|2|3|4|5)
    public float time;

    public override IMConfigType GetConfigType(){
        return IMConfigType.KnowCodes;
    }

    /// <summary>
    /// Three rows of nine labels each; the mahjong option picks whole rows by a 1-based number.
    /// </summary>
    static string[,] mahjongs = new string[,]{{"一筒","二筒","三筒","四筒","五筒","六筒","七筒","八筒","九筒"},
        {"一条","二条","三条","四条","五条","六条","七条","八条","九条"},
        {"一万","二万","三万","四万","五万","六万","七万","八万","九万"}};
    
    public override void Init(XmlNode node){
        groupid = node.Attributes["groupid"].Value;
        time = Convert.ToSingle(node.Attributes["time"].Value);
        if(node.Attributes["codes"] != null){
            // The attribute has the form kind:argument. The kind picks the branch below, and a
            // value with no colon falls through to the final branch.
            string[] strs_codes = node.Attributes["codes"].Value.Split(':');  
            if(strs_codes[0] == "number"){
                // The all option gives 110 codes: "0" to "99", then the two-digit forms "00" to
                // "09".
                if(strs_codes[1].Contains("all")){
                    codes = new string[110];
                    for(int i=0;i<100;i++){
                        codes[i] = i.ToString();
                    }
                    for(int i=0;i<10;i++){
                        codes[100+i] = "0"+i.ToString();
                    }
                }else{
                    // A range "a-b" gives every integer from a to b inclusive. For example, "3-5"
                    // gives count 3 and the codes "3", "4" and "5".
                    string[] strs_num = strs_codes[1].Split('-');
                    if(strs_num.Length != 2){
                        Debug.Log("配置表出错:"+name+"-"+node.Name);
                    }
                    int num1 = Convert.ToInt32(strs_num[0]);
                    int num2 = Convert.ToInt32(strs_num[1]);
                    int count = num2 - num1 + 1;
                    codes = new string[count];
                    for(int i=0; i<count; i++){
                        codes[i] = (num1 + i).ToString();
                    }
                }
            }else if(strs_codes[0] == "poker"){
                // Each '|'-separated suit prefix gets 13 codes. These are ranks 1 to 9, then J, Q,
                // K and A, stored at offsets i*13 through i*13+12. For example, "poker:1|2" gives
                // 26 codes, from "11" to "1A" and then "21" to "2A".
                string[] strs_poker = strs_codes[1].Split('|');
                if(strs_poker == null || strs_poker.Length == 0){
                    Debug.Log("配置表出错:"+name+"-"+node.Name);
                }
                codes = new string[13*strs_poker.Length];
                for(int i=0;i<strs_poker.Length;i++){
                    for(int j=0;j<9;j++){
                        codes[i*13+j] = strs_poker[i]+(j+1).ToString();
                    }
                    codes[i*13+9] = strs_poker[i]+"J"; 
                    codes[i*13+10] = strs_poker[i]+"Q"; 
                    codes[i*13+11] = strs_poker[i]+"K"; 
                    codes[i*13+12] = strs_poker[i]+"A"; 
                }            
            }else if(strs_codes[0] == "letter"){
                codes = new string[]{"a","b","c","d","e", "f","g","h","i","j", "k","l","m","n","o", "p","q","r","s","t", "u","v","w","x","y", "z"};
            }else if(strs_codes[0] == "mahjong"){
                // Each entry is a 1-based row of the table above and adds nine labels. For
                // example, "mahjong:1|3" gives 18 codes, rows 0 and 2 in order.
                string[] strs_mahjong = strs_codes[1].Split('|');
                if(strs_mahjong == null || strs_mahjong.Length == 0){
                    Debug.Log("配置表出错:"+name+"-"+node.Name);
                }
                codes = new string[9*strs_mahjong.Length];
                for(int i=0;i<strs_mahjong.Length;i++){
                    int mKind = Convert.ToInt32(strs_mahjong[i]);
                    for(int j=0;j<9;j++){
                        codes[i*9+j] = mahjongs[mKind - 1, j];
                    }
                }
            }else{
                // With no recognised kind, the whole value is the code list, split on '|' or ';'.
                // For example, "a|b;c" gives three codes.
                codes = strs_codes[0].Split('|',';');
            }
        }
    }
}

public class IMCfgNumbersMemory : IMCfgBase{
    public int difficulty = 50;
    public int need = 1;

    public override IMConfigType GetConfigType(){
        return IMConfigType.NumbersMemory;
    }
    public override void Init(XmlNode node){
        // difficulty must be a multiple of 10. A value that is not is logged but still kept.
        difficulty = Convert.ToInt32(node.Attributes["difficulty"].Value);
        if(difficulty % 10 != 0){
            Debug.LogError("[NumbersMemory : difficulty] 必须是10的整数倍！");
        }
        // need is required here, just as difficulty is; a missing attribute is not defaulted.
        need = Convert.ToInt32(node.Attributes["need"].Value);
    }
}

//识记扑克
public class IMCfgPokerMemory : IMCfgBase{
    public int difficulty = 1; 
    public int need = 1;

    public override IMConfigType GetConfigType(){
        return IMConfigType.PokerMemory;
    }
    public override void Init(XmlNode node){
        difficulty = Convert.ToInt32(node.Attributes["difficulty"].Value);
        need = Convert.ToInt32(node.Attributes["need"].Value);
    }
}

public class IMCfgPIMemory : IMCfgBase{
    public int difficulty = 1; 
    public int need = 1;

    public override IMConfigType GetConfigType(){
        return IMConfigType.PIMemory;
    }
    public override void Init(XmlNode node){
        difficulty = Convert.ToInt32(node.Attributes["difficulty"].Value);
        need = Convert.ToInt32(node.Attributes["need"].Value);
    }
}

//识记常用电话号码
public class IMCfgPhoneNumber : IMCfgBase{
    public int difficulty = 1; 
    public int need = 1;

    public override IMConfigType GetConfigType(){
        return IMConfigType.PhoneNumber;
    }
    public override void Init(XmlNode node){
        difficulty = Convert.ToInt32(node.Attributes["difficulty"].Value);
        need = Convert.ToInt32(node.Attributes["need"].Value);
    }
}

//识记经典
public class IMCfgClassicsMemory : IMCfgBase{
    public string[] content;

    public override IMConfigType GetConfigType(){
        return IMConfigType.ClassicsMemory;
    }
    public override void Init(XmlNode node){
        // Items of content are separated by '|'.
        content = node.Attributes["content"].Value.Split('|');
    }
}

public class IMCfgHtmlView : IMCfgBase{
    public string url;
    public float time;

    public override IMConfigType GetConfigType(){
        return IMConfigType.HtmlView;
    }

    public override void Init(XmlNode node){
        url = node.Attributes["url"].Value;
        time = Convert.ToSingle(node.Attributes["time"].Value);   
    }

}

public class IMCfgPositionMemory : IMCfgBase{
    public static int maxCount = 3; 
    public string[] title;   
    public string[][] content;
    public int maxOneCount;

    public override IMConfigType GetConfigType(){
        return IMConfigType.PositionMemory;
    }
    /// <summary>
    /// Both attributes are optional. When content is absent, maxOneCount keeps its default of 0.
    /// </summary>
    public override void Init(XmlNode node){
        if(node.Attributes["title"] != null){
            title = node.Attributes["title"].Value.Split('|');
        }
        if(node.Attributes["content"] != null){
            // Groups are split on '|' and items inside a group on ','. For example, "a,b|c,d"
            // gives two rows of two and maxOneCount 2.
            string[] strs = node.Attributes["content"].Value.Split('|');
            content = new string[strs.Length][];
            content[0] = strs[0].Split(',');
            maxOneCount = content[0].Length;
            for(int i=1; i<strs.Length; i++){
                content[i] = strs[i].Split(',');
                // Every row must have as many items as the first. On a mismatch the method logs
                // and returns at once, so later rows stay null and the title check below is
                // skipped.
                if(maxOneCount != content[i].Length){
                    Debug.LogError(string.Format("IMCfgPositionMemory : content 某个部位的数量不一致:{0}", strs[i]));
                    return;
                }
            }
        }
        // When titles are given, there must be exactly one per item in a row.
        if(title != null && maxOneCount != title.Length){
            Debug.LogError("IMCfgPositionMemory : maxOneCount != title.Length");
        }
    }
}


//路线，内含多个子项
public class IMCfgLine{
    public string guid;
    public string name;
    /// <summary>
    /// The value starts as true and is recomputed by CalculateFinishs after every load.
    /// </summary>
    public bool finish = true;
    /// <summary>
    /// Holds configs in document order. It can also include items whose guid duplicated an earlier
    /// config.
    /// </summary>
    public List<IMCfgBase> listConfigs = new List<IMCfgBase>();

}

public class IMCfgMap{
    public string guid;
    public string name;
    public string[] loads;
    public string[] ids;
    public string headName;
    public string headImage;
    public Color headColor;
    public string[] menuNames;
    public string introInfo;
    public string[] community;
}

public class IMCfgGeneral{
    public string[] tags;
    public Color[] colors;
}

public class IntellModuleConfig 
{
    /// <summary>
    /// These tables are keyed by guid and build up across Load calls; nothing shown here clears
    /// them. The first entry for a guid is the one kept.
    /// </summary>
    public static Dictionary<string,IMCfgBase> dicIMCfgs = new Dictionary<string, IMCfgBase>();
    public static Dictionary<string,IMCfgLine> dicIMLines = new Dictionary<string, IMCfgLine>();
    public static Dictionary<string,IMCfgMap> dicIMMaps = new Dictionary<string, IMCfgMap>();
    public static IMCfgGeneral imCfgGeneral = new IMCfgGeneral();

    /// <summary>
    /// Holds the names already passed to LoadNeed, so each file is requested at most once.
    /// </summary>
    static HashSet<string> hasLoadedCfg = new HashSet<string>();

    /// <summary>
    /// Returns null for an unknown guid instead of throwing. GetLine and GetMap below do the same.
    /// </summary>
    public static IMCfgBase GetCfg(string guid){
        if(dicIMCfgs.ContainsKey(guid)){
            return dicIMCfgs[guid];
        }
        return null;
    }

    public static IMCfgLine GetLine(string guid){
        if(dicIMLines.ContainsKey(guid)){
            return dicIMLines[guid];
        }
        return null;
    }

    public static IMCfgMap GetMap(string guid)
    {
        if (dicIMMaps.ContainsKey(guid))
        {
            return dicIMMaps[guid];
        }
        return null;
    }

    /// <summary>
    /// A line is finished only when every config in it reports finished, and the loop stops at the
    /// first one that does not. A line with no configs stays finished.
    /// </summary>
    public static void CalculateFinishs(){
        foreach(IMCfgLine line in dicIMLines.Values){
            line.finish = true;
            foreach(IMCfgBase info in line.listConfigs){
                if(!info.IsFinish()){
                    line.finish = false; 
                    break;
                }
            }
        }
    }

    public static void Load(string xmlName){
        TextAsset configAsset = WebResources.Load<TextAsset>(xmlName);
        if(configAsset == null){
            Debug.LogError("未找到配置表:" + xmlName);
            return;
        }
        string configString = configAsset.text;
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, the parser does not fetch external resources such as DTDs that the XML
        // refers to.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(configString);

        XmlNodeList lineNodeList = xmlDoc.SelectNodes("Route/Lines/Line");
        for(int i=0;i<lineNodeList.Count;i++){
            XmlNode lineNode = lineNodeList[i];
            string lineGuid = lineNode.Attributes["guid"].Value;
            
            IMCfgLine info = new IMCfgLine();
            // A repeated line guid adds its children to the existing line and logs it. The first
            // line's name is kept.
            if(dicIMLines.ContainsKey(lineGuid)){
                info = dicIMLines[lineGuid];
                Debug.LogError(string.Format("读取[Line]时发现重复的GUID：{0}，已将其合并!", info.guid));
            }else{
                info = new IMCfgLine();
                info.guid = lineGuid;
                info.name = lineNode.Attributes["name"].Value;
                dicIMLines.Add(info.guid, info);
            }

            for(int j=0;j<lineNode.ChildNodes.Count;j++){
                XmlNode node = lineNode.ChildNodes[j];
                IMCfgBase item = IMCfgBase.NewString(node.Name);
                if(item == null){
                    continue;
                }
                
                // guid and name are required on every module element, while desc and tag default
                // to the empty string. These are set before Init so that Init's log messages can
                // include name.
                item.guid = node.Attributes["guid"].Value;
                item.name = node.Attributes["name"].Value;
                if(node.Attributes["desc"] != null){
                    item.desc = node.Attributes["desc"].Value;
                }else{
                    item.desc = string.Empty;
                }
                if(node.Attributes["tag"] != null){
                    item.tag = node.Attributes["tag"].Value;
                }else{
                    item.tag = string.Empty;
                }
                item.Init(node);

                // The item is added to the line even when its guid is a duplicate. In that case
                // the lookup table keeps the earlier item.
                info.listConfigs.Add (item);

                if(!dicIMCfgs.ContainsKey(item.guid)){
                    dicIMCfgs.Add (item.guid, item);
                }else{
                    Debug.LogError(string.Format("读取[{0}]错误，出现重复的GUID：{1}", node.Name, item.guid));
                }
            }
        }

        XmlNodeList generalList = xmlDoc.SelectNodes("Route/General");
        // General is read only when exactly one such node exists. Otherwise the colors and tags
        // from an earlier load stay in place.
        if(generalList.Count == 1){
            string[] cs = generalList[0].Attributes["colors"].Value.Split('|');
            imCfgGeneral.colors = new Color[cs.Length];
            for(int j=0; j<cs.Length; j++){
                string[] c1 = cs[j].Split('.');
                imCfgGeneral.colors[j] = new Color(Convert.ToSingle(c1[0])/255f, Convert.ToSingle(c1[1])/255f,
                Convert.ToSingle(c1[2])/255f, Convert.ToSingle(c1[3])/255f);
            }
            imCfgGeneral.tags = generalList[0].Attributes["tags"].Value.Split('|');
        }

        XmlNodeList mapList = xmlDoc.SelectNodes("Route/Map");
        for (int i = 0; i < mapList.Count; i++)
        {
            XmlNode mapNode = mapList[i];
            IMCfgMap newMapInfo = new IMCfgMap();
            newMapInfo.name = mapNode.Attributes["name"].Value;
            newMapInfo.guid = mapNode.Attributes["guid"].Value;
            if(mapNode.Attributes["load"] != null){
                newMapInfo.loads = mapNode.Attributes["load"].Value.Split('|');
            }
            // The load attribute is optional and leaves loads null when absent, but ids, Head and
            // Menu are all required.
            newMapInfo.ids = mapNode.Attributes["ids"].Value.Split('|');
            
            XmlNode headNode = mapNode.SelectSingleNode("Head");
            newMapInfo.headName = headNode.Attributes["name"].Value;
            newMapInfo.headImage = headNode.Attributes["image"].Value;
            int bgcolor = Convert.ToInt32(headNode.Attributes["bgcolor"].Value);
            // bgcolor wraps around the color list. For example, 7 with five colors selects index
            // 2. This needs colors to have been set by a General node, in this file or an earlier
            // one.
            newMapInfo.headColor = imCfgGeneral.colors[bgcolor%imCfgGeneral.colors.Length];
            
            XmlNode menuNode = mapNode.SelectSingleNode("Menu");
            newMapInfo.menuNames = menuNode.Attributes["names"].Value.Split('|');
            if(menuNode.Attributes["intro"] != null){
                newMapInfo.introInfo = menuNode.Attributes["intro"].Value;
            }
            if(menuNode.Attributes["comm"] != null){
                newMapInfo.community = menuNode.Attributes["comm"].Value.Split('|');                
            }

           
            if(!dicIMMaps.ContainsKey(newMapInfo.guid)){
                dicIMMaps.Add(newMapInfo.guid, newMapInfo);
            }else{
                Debug.LogError(string.Format("读取[Map]错误，出现重复的GUID：{0}", newMapInfo.guid));
            }
        }
         
        // Runs after all lines are merged, so a line gathered from several files is judged on all
        // of its configs.
        CalculateFinishs();
    }

    /// <summary>
    /// A null array does nothing. Each name is recorded before it loads, so a missing asset is not
    /// requested again. The name gets the ".xml.bytes" suffix.
    /// </summary>
    public static void LoadNeed(string[] xmlNames){
        if(xmlNames == null){
            return;
        }
        for(int i=0;i<xmlNames.Length;i++){
            if(hasLoadedCfg.Contains(xmlNames[i])){
                continue;
            }
            hasLoadedCfg.Add(xmlNames[i]);
            Load(xmlNames[i] + ".xml.bytes");
        }
    }
}

}//namespace end
