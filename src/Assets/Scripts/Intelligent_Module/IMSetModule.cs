using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using xmlSets;

namespace xmlSets
{
    /// <summary>
    /// 一个组对应的items记录类
    /// </summary>
    public class IMSetModule
    {
        public string Name;
        public string PathName;
        public bool IsReady;
        public bool IsDirty;
        public bool IsLocked;
        /// <summary>
        /// Holds the UTF-8 bytes from the most recent Save.
        /// </summary>
        public byte[] xmlBytesCache;
        public Dictionary<string, IMSetItemExBase> dicItems = new Dictionary<string, IMSetItemExBase>();

        public static IMSetModule NewString(string name)
        {
            IMSetModule setModule = new IMSetModule();
            setModule.Name = name;
            setModule.PathName = string.Format("{0}/{1}.xml.bytes", Application.persistentDataPath, setModule.Name);
            setModule.Load();
            return setModule;
        }

        public IMSetItemExBase Get(string guid)
        {
            IMSetItemExBase setitem = null;
            if (!dicItems.TryGetValue(guid,out setitem))
            {
                // Creates the record subtype that matches this group name; when the factory
                // returns null nothing is cached and the caller gets null.
                setitem = IMSetItemExBase.NewString(Name);
                if (setitem == null)
                    return null;

                setitem.guid = guid;
                dicItems.Add(setitem.guid, setitem);
            }
            return setitem;
        }

        /// <summary>
        /// 记录类的load分为解析底包的xml和解析下包的xml
        /// </summary>
        public void Load()
        {
            /// 统一用WebResources.LoadText来加载记录类
            string contents = WebResources.LoadText(string.Format("{0}.xml.bytes",Name));
            // No stored text means no records, but the module still counts as ready, with an empty
            // dictionary.
            if (contents == null)
            {
                IsReady = true;
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(contents);

            
            XmlNodeList xmlNodeLists = xmlDoc.SelectNodes("Sets/Items");
            // Records are read only when exactly one Sets/Items node exists; otherwise the
            // dictionary stays empty.
            if (xmlNodeLists.Count == 1)
            {
                XmlNodeList xmlNodeList = xmlNodeLists[0].ChildNodes;
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    XmlNode xmlNode = xmlNodeList[i];
                    IMSetItemExBase setitem = IMSetItemExBase.NewString(Name);

                    // Each child node must carry all six attributes as integers, apart from guid.
                    // A duplicate guid makes Dictionary.Add throw.
                    setitem.guid    = xmlNode.Attributes["guid"].Value;
                    setitem.right   = System.Convert.ToInt32(xmlNode.Attributes["right"].Value);
                    setitem.mtime   = System.Convert.ToInt32(xmlNode.Attributes["mtime"].Value);
                    setitem.atime   = System.Convert.ToInt32(xmlNode.Attributes["atime"].Value);
                    setitem.alltime = System.Convert.ToInt32(xmlNode.Attributes["alltime"].Value);
                    setitem.times   = System.Convert.ToInt32(xmlNode.Attributes["times"].Value);
                    // Lets the record subtype read its own extra fields from the same node.
                    setitem.Load(xmlNode);
                    dicItems.Add(setitem.guid, setitem);
                }
            }
            IsReady = true;
        }

#region xmlSave
        /// <summary>
        /// 将数据保存到PathName
        /// </summary>
        public void Save()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", null, null);
            xmlDeclaration.Encoding = "UTF-8";       
       
            XmlElement nodeSets = xmlDoc.CreateElement("Sets");
            xmlDoc.AppendChild(nodeSets);

            XmlElement nodeItems = xmlDoc.CreateElement("Items");
            nodeSets.AppendChild(nodeItems);


            // Writes the common attributes in the same layout that Load reads.
            foreach (var item in dicItems.Values)
            {
                XmlElement nodeItem = xmlDoc.CreateElement("Item");
                nodeItems.AppendChild(nodeItem);

                nodeItem.SetAttribute("guid", item.guid);
                nodeItem.SetAttribute("right", item.right.ToString());
                nodeItem.SetAttribute("mtime", item.mtime.ToString());
                nodeItem.SetAttribute("atime", item.atime.ToString());
                nodeItem.SetAttribute("alltime", item.alltime.ToString());
                nodeItem.SetAttribute("times", item.times.ToString());

                item.Save();
            }

            StringWriter sw = new StringWriter();
            xmlDoc.Save(sw);
            xmlBytesCache = Encoding.UTF8.GetBytes(sw.ToString());

            // FileMode.Create replaces any existing file at PathName.
            using (var fs = File.Open(PathName, FileMode.Create))
            {
                fs.Write(xmlBytesCache, 0, xmlBytesCache.Length);
                fs.Close();
            }
        }
#endregion
    }
}
