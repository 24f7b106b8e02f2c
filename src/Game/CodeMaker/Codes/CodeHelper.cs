/*
 * Reads and writes the code-group XML files. Load walks every configured set path and hands each
 * file name to LoadXml, which loads a name at most once, then Load_CodeGroupSet parses the text
 * and fills CodeGroupSet.Self through Load_CodeGroup, Load_Link and Load_Log for each CodeGroup
 * element. Saving runs the other way: Save picks the groups of one CodeType, and Save_CodeGroup
 * with Save_Codes rebuild the same element and attribute layout, cache the UTF-8 bytes on that
 * type's state and overwrite the file. Load_CodeLibary is separate and returns image lists grouped
 * by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;

namespace Codes{
    public class CodeHelper {
        /// <summary>
        /// Only the part after the last slash is used as the resource name, so "sets/a.xml" loads
        /// "a.xml"; a path with no slash gives LastIndexOf -1 and is used whole.
        /// </summary>
        public static void Load() {
            foreach (var path in AppConfig.DicCodeGroupSetPath.Values) {
                string fileName = path.Substring(path.LastIndexOf("/") + 1);
                LoadXml(fileName);

            }
        }

        /// <summary>
        /// The name goes into hasLoadSet before the text is fetched, so a repeat call with the same
        /// name returns at once, and a load that throws is not retried later.
        /// </summary>
        public static void LoadXml(string fileName) {
            if (GlobalUtility.GUConfig.hasLoadSet.Contains(fileName))
                return;
            GlobalUtility.GUConfig.hasLoadSet.Add(fileName);
            // A null from LoadText falls back to a TextAsset of the same name; if that is missing
            // too, reading .text throws.
            var xmlStr = WebResources.LoadText(fileName);
            if (xmlStr == null) {
                xmlStr = WebResources.Load<TextAsset>(fileName).text;
            }
            Load_CodeGroupSet(xmlStr);
        }


        public static void Load_CodeGroupSet(string xmlStr) {
            XmlDocument doc = new XmlDocument();
            // With no resolver the parser does not fetch external DTDs or entities that the text
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xmlStr);
            // The type stays Custom unless there is exactly one CodeGroupSet element; then its
            // ctype attribute is read as the enum's integer value, the form Save_CodeGroup writes.
            CodeMaker.CodeType codeType = CodeMaker.CodeType.Custom;
            XmlNodeList csetRoots = doc.SelectNodes("Sets/CodeGroupSet");
            if (csetRoots.Count == 1) {
                codeType = (CodeMaker.CodeType)System.Convert.ToInt32(csetRoots[0].Attributes["ctype"].Value);
            }

            // Every CodeGroup under any CodeGroupSet gets the single codeType chosen above. The
            // name, guid and edit attributes must be present: a missing one makes the indexer
            // return null and reading .Value throws.
            XmlNodeList nodeList = doc.SelectNodes("Sets/CodeGroupSet/CodeGroup");
            for (int i = 0; i < nodeList.Count; i++) {
                string name = nodeList[i].Attributes["name"].Value;
                string guid = nodeList[i].Attributes["guid"].Value;
                string _edit = nodeList[i].Attributes["edit"].Value;

                var group= CodeGroupSet.Self.Create(name, guid,codeType);
                group.Edit = _edit;
                Load_CodeGroup(nodeList[i], group );
                Load_Link(nodeList[i], group);
                Load_Log(nodeList[i], group);
            }
            // The state is flagged ready only after every group has been read; the type needs an
            // existing entry in DicCodeGroupState or this lookup throws.
            CodeGroupSet.Self.DicCodeGroupState[codeType].IsReady = true;
        }

        static void Load_CodeGroup(XmlNode xmlNode, CodeGroup group) {
            XmlNodeList nodeList = xmlNode.SelectNodes("Code");
            for (int i = 0; i < nodeList.Count; i++) {
                XmlNode node = nodeList[i];
                string name = node.Attributes["name"].Value;
                var code = group.Create(name);
                
                // The element name Lable must match what Save_Codes writes. Time is parsed with
                // the invariant culture, the same one used when saving, so a file reads back alike
                // on machines whose locale uses a comma decimal separator.
                XmlNodeList lbls = node.SelectNodes("Lable");
                for (int t = 0; t < lbls.Count; t++) {
                    XmlNode lblNode = lbls[t];
                    string _name = lblNode.Attributes["name"].Value;
                    string guid = lblNode.Attributes["guid"].Value;
                    Lable lbl = code.Create(_name, guid);                    
                    lbl.Image = lblNode.Attributes["image"].Value;
                    lbl.Desc = lblNode.Attributes["desc"].Value;
                    lbl.Time = (float)System.Convert.ToDouble(lblNode.Attributes["time"].Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Each Item goes through Link.Add, which updates an existing name in place, or, once the
        /// cap is reached, drops a new item whose time is not above the last entry's; the list is
        /// re-sorted after each LinkSX or LinkLJ element so later items compare against the
        /// smallest remaining time.
        /// </summary>
        static void Load_Link(XmlNode xmlNode, CodeGroup group) {
            XmlNodeList linkNodesSX = xmlNode.SelectNodes("LinkSX");
            for (int i = 0; i < linkNodesSX.Count; i++) {
                XmlNodeList nodeList = linkNodesSX[i].SelectNodes("Item");
                for (int j = 0; j < nodeList.Count; j++) {
                    var item = nodeList[j];
                    string name = item.Attributes["name"].Value;
                    string to = item.Attributes["to"].Value;
                    float time = System.Convert.ToSingle(item.Attributes["time"].Value, CultureInfo.InvariantCulture);

                    group.LinkerSX.Add(name, to, time);
                }
                group.LinkerSX.Sort();
            }
            
            XmlNodeList linkNodesLJ = xmlNode.SelectNodes("LinkLJ");
            for (int i = 0; i < linkNodesLJ.Count; i++) {
                XmlNodeList nodeList = linkNodesLJ[i].SelectNodes("Item");
                for (int j = 0; j < nodeList.Count; j++) {
                    var item = nodeList[j];
                    string name = item.Attributes["name"].Value;
                    string to = item.Attributes["to"].Value;
                    float time = System.Convert.ToSingle(item.Attributes["time"].Value, CultureInfo.InvariantCulture);

                    group.LinkerLJ.Add(name, to, time);
                }
                group.LinkerLJ.Sort();
            }
        }

        /// <summary>
        /// Log items are appended as stored, in file order, with no cap and no merging by day;
        /// lastday is read as a plain integer.
        /// </summary>
        static void Load_Log(XmlNode xmlNode, CodeGroup group) {
            XmlNodeList logsNodesSX = xmlNode.SelectNodes("LogSX");
            for (int i = 0; i < logsNodesSX.Count; i++) {
                XmlNodeList nodeList = logsNodesSX[i].SelectNodes("Item");
                for (int j = 0; j < nodeList.Count; j++) {
                    var item = nodeList[j];
                    float usetime = System.Convert.ToSingle(item.Attributes["usetime"].Value, CultureInfo.InvariantCulture);
                    float score = System.Convert.ToSingle(item.Attributes["score"].Value, CultureInfo.InvariantCulture);
                    int lastday = System.Convert.ToInt32(item.Attributes["lastday"].Value);

                    group.LogSX.Add(usetime, score, lastday);
                }
            }

            XmlNodeList logsNodesLJ = xmlNode.SelectNodes("LogLJ");
            for (int i = 0; i < logsNodesLJ.Count; i++) {
                XmlNodeList nodeList = logsNodesLJ[i].SelectNodes("Item");
                for (int j = 0; j < nodeList.Count; j++) {
                    var item = nodeList[j];
                    float usetime = System.Convert.ToSingle(item.Attributes["usetime"].Value, CultureInfo.InvariantCulture);
                    float score = System.Convert.ToSingle(item.Attributes["score"].Value, CultureInfo.InvariantCulture);
                    int lastday = System.Convert.ToInt32(item.Attributes["lastday"].Value);

                    group.LogLJ.Add(usetime, score, lastday);
                }
            }
        }

        /// <summary>
        /// Maps each Images element's name attribute to its image attributes, keeping the first
        /// occurrence of each image and dropping repeats within the same group. Two Images elements
        /// with the same name make Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, List<string>> Load_CodeLibary(string xmlStr) {
            Dictionary<string, List<string>> dicGroups = new Dictionary<string, List<string>>();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlStr);
            XmlNodeList imgGroups = doc.SelectNodes("Groups/Images");
            for (int i = 0; i < imgGroups.Count;i++ ) {
                List<string> sublist = new List<string>();
                XmlNodeList imgNode = imgGroups[i].SelectNodes("Image");
                for(int j=0;j<imgNode.Count;j++){
                    string img = imgNode[j].Attributes["image"].Value;
                    if (!sublist.Contains(img))
                        sublist.Add(img);
                }
                dicGroups.Add(imgGroups[i].Attributes["name"].Value, sublist);
            }
            return dicGroups;
        }

        /// <summary>
        /// Collects every group in CodeGroupSet.Self whose codeType equals the argument, in key
        /// order, and writes them together, so one file holds all groups of one type.
        /// </summary>
        public static void Save(CodeMaker.CodeType _ct) {
            List<CodeGroup> _list = new List<CodeGroup>();            
            foreach (string key in CodeGroupSet.Self.Keys) {
                var group = CodeGroupSet.Self.Find(key);
                if (group.codeType == _ct) {
                    _list.Add(group);
                }
            }
            Save_CodeGroup(_ct,_list);            
        }

        public static void Save_CodeGroup(CodeMaker.CodeType _ct, List<CodeGroup> groupList) {
            // A type with no configured path is skipped and nothing is written.
            if (!AppConfig.DicCodeGroupSetPath.ContainsKey(_ct)) {
                return;
            }
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            doc.AppendChild(xmldecl);
            XmlElement xmlRoot = doc.CreateElement("Sets");
            doc.AppendChild(xmlRoot);

            XmlElement cset = doc.CreateElement("CodeGroupSet");
            xmlRoot.AppendChild(cset);
            // The type is stored as its integer value, which Load_CodeGroupSet converts back to
            // the enum.
            cset.SetAttribute("ctype", System.Convert.ToInt32(_ct).ToString());

            foreach (var group in groupList) {                
                XmlElement xmlCodeGroup = doc.CreateElement ("CodeGroup");
                cset.AppendChild (xmlCodeGroup);

                Save_Codes(doc,xmlCodeGroup,group);
            }

            StringWriter sw = new StringWriter();
            doc.Save(sw);
            // The bytes are cached on the type's state before the file is opened, so the cache
            // holds the new content even if the write fails. FileMode.Create truncates an existing
            // file, so each save replaces the whole set.
            var codeGroupState = CodeGroupSet.Self.DicCodeGroupState[_ct];
            codeGroupState.xmlBytesCache= Encoding.UTF8.GetBytes(sw.ToString());
            using (FileStream fs = File.Open(AppConfig.DicCodeGroupSetPath[_ct], FileMode.Create)) {
                fs.Write(codeGroupState.xmlBytesCache, 0, codeGroupState.xmlBytesCache.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// Writes the attributes and child elements that Load_CodeGroup, Load_Link and Load_Log
        /// read back. The LinkSX, LinkLJ, LogSX and LogLJ elements are written even when empty; the
        /// loader then finds no Item children and adds nothing. Floats use the invariant culture to
        /// round-trip through the loader's conversions.
        /// </summary>
        static void Save_Codes (XmlDocument xmlDoc, XmlElement xmlCodeGroup, CodeGroup group) {
            xmlCodeGroup.SetAttribute("guid", group.Guid);           
            xmlCodeGroup.SetAttribute("name", group.Name);
            xmlCodeGroup.SetAttribute("edit", group.Edit);
            foreach (string key in group.Keys){
                var code = group.Find(key);

                XmlElement xmlCode = xmlDoc.CreateElement("Code");
                xmlCodeGroup.AppendChild(xmlCode);
                xmlCode.SetAttribute("name", code.Name);
                foreach (string ln in code.Keys) {
                    var lbl = code.Find(ln);

                    XmlElement xmlLbl = xmlDoc.CreateElement("Lable");
                    xmlCode.AppendChild(xmlLbl);
                    xmlLbl.SetAttribute("guid", lbl.Guid);
                    xmlLbl.SetAttribute("name", lbl.Name);
                    xmlLbl.SetAttribute("image", lbl.Image);
                    xmlLbl.SetAttribute("desc", lbl.Desc);
                    xmlLbl.SetAttribute("time", lbl.Time.ToString(CultureInfo.InvariantCulture));
                }
            }
            
           
            XmlElement xmlLinkSX = xmlDoc.CreateElement("LinkSX");
            xmlCodeGroup.AppendChild(xmlLinkSX);
            foreach (var item in group.LinkerSX.listItems) {
                XmlElement xmlItem = xmlDoc.CreateElement("Item");
                xmlLinkSX.AppendChild(xmlItem);
                xmlItem.SetAttribute("name", item.name);
                xmlItem.SetAttribute("to", item.to);
                xmlItem.SetAttribute("time", item.time.ToString(CultureInfo.InvariantCulture));
            }

            XmlElement xmlLinkLJ = xmlDoc.CreateElement("LinkLJ");
            xmlCodeGroup.AppendChild(xmlLinkLJ);
            foreach (var item in group.LinkerLJ.listItems) {
                XmlElement xmlItem = xmlDoc.CreateElement("Item");
                xmlLinkLJ.AppendChild(xmlItem);
                xmlItem.SetAttribute("name", item.name);
                xmlItem.SetAttribute("to", item.to);
                xmlItem.SetAttribute("time", item.time.ToString(CultureInfo.InvariantCulture));
            }
            XmlElement xmlLogsSX = xmlDoc.CreateElement("LogSX");
            xmlCodeGroup.AppendChild(xmlLogsSX);
            foreach (var item in group.LogSX.listItems) {
                XmlElement xmlItem = xmlDoc.CreateElement("Item");
                xmlLogsSX.AppendChild(xmlItem);
                xmlItem.SetAttribute("usetime", item.usetime.ToString(CultureInfo.InvariantCulture));
                xmlItem.SetAttribute("score", item.score.ToString(CultureInfo.InvariantCulture));
                xmlItem.SetAttribute("lastday", item.lastday.ToString());
            }

            XmlElement xmlLogsLJ = xmlDoc.CreateElement("LogLJ");
            xmlCodeGroup.AppendChild(xmlLogsLJ);
            foreach (var item in group.LogLJ.listItems) {
                XmlElement xmlItem = xmlDoc.CreateElement("Item");
                xmlLogsLJ.AppendChild(xmlItem);
                xmlItem.SetAttribute("usetime", item.usetime.ToString(CultureInfo.InvariantCulture));
                xmlItem.SetAttribute("score", item.score.ToString(CultureInfo.InvariantCulture));
                xmlItem.SetAttribute("lastday", item.lastday.ToString());
            }
            
        }

        

    }
}
