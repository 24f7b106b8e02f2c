/*
 * Keeps a static in-memory table of float values keyed by guid strings, loaded from and saved to
 * an XML file of Sets/Item elements. Set and Add write slot 0 of an entry, creating the entry when
 * it is absent, and both mark the table dirty. Get reads slot 0, or returns 0 for an unknown guid.
 * Load fills the table from text fetched by the file-name part of the configured path, and sets
 * IsReady even when no text comes back. Save rebuilds the XML from every entry, keeps its UTF-8
 * bytes in xmlBytesCache and overwrites the file at the full configured path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace xmlSets
{
    public class IMSetItem
    {
        public string guid;
        static public int maxValueCount = 3;
        /// <summary>
        /// Each item gets maxValueCount slots when it is created; Set, Add and Get use only slot 0,
        /// while Load and Save carry all slots.
        /// </summary>
        public float[] values = new float[maxValueCount];
    }
    public class IntellModuleSets
    {
        static public bool IsReady = false;
        static public bool IsDirty = false;
        static public bool IsLocked = false;
        //从 guid查询 _values, 不存在的话返回 0
        static public Dictionary<string, IMSetItem> dicItems = new Dictionary<string, IMSetItem>();
        static public byte[] xmlBytesCache = null;

        static public void Set(string guid, float v)
        {
            if (dicItems.ContainsKey(guid))
            {
                dicItems[guid].values[0] = v;
            }
            else
            {
                IMSetItem item = new IMSetItem();
                item.guid = guid;
                item.values[0] = v;
                dicItems.Add(item.guid, item);
            }
            IsDirty = true;
        }
        static public void Add(string guid, float v)
        {
            if (dicItems.ContainsKey(guid))
            {
                // For an absent guid the sum starts from v, so Add("a", 2) then Add("a", 3) leaves
                // 5.
                dicItems[guid].values[0] += v;
            }
            else
            {
                IMSetItem item = new IMSetItem();
                item.guid = guid;
                item.values[0] = v;
                dicItems.Add(item.guid, item);
            }
            IsDirty = true;
        }
        static public float Get(string guid)
        {
            if (dicItems.ContainsKey(guid))
            {
                return dicItems[guid].values[0];
            }
            else
            {
                return 0;
            }
        }
        static public void Load()
        {
            // Only the text after the last '/' is passed on; with no '/', LastIndexOf gives -1, so
            // the whole path is used.
            string path = AppConfig.IntellModuleSetsPath.Substring(
                AppConfig.IntellModuleSetsPath.LastIndexOf("/") + 1);
            string data = WebResources.LoadText(path);
            if (data == null)
            {
                IsReady = true;
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(data);
            XmlNodeList nodeSets = doc.SelectNodes("Sets/Item");
            for (int i = 0; i < nodeSets.Count; i++)
            {
                XmlNode node = nodeSets[i];
                IMSetItem item = new IMSetItem();
                // Every Item needs a guid attribute and value0 up to value(maxValueCount-1); a
                // missing attribute makes the indexer return null and this line throw.
                item.guid = node.Attributes["guid"].Value;
                for (int k = 0; k < IMSetItem.maxValueCount; k++)
                {
                    item.values[k] = Convert.ToSingle(node.Attributes["value" + k].Value);
                }
                // Entries already in the table win over the file, and a guid repeated in the file
                // keeps its first occurrence.
                if (!dicItems.ContainsKey(item.guid)) dicItems.Add(item.guid, item);
            }
            IsReady = true;
        }
        static public void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration declare = doc.CreateXmlDeclaration("1.0", null, null);
            declare.Encoding = "UTF-8";

            XmlElement nodeSets = doc.CreateElement("Sets");
            doc.AppendChild(nodeSets);

            foreach (var value in dicItems.Values)
            {
                XmlElement node = doc.CreateElement("Item");
                nodeSets.AppendChild(node);
                node.SetAttribute("guid", value.guid);
                for (int i = 0; i < IMSetItem.maxValueCount; i++)
                {
                    node.SetAttribute("value" + i, value.values[i].ToString());
                }
            }
            StringWriter sw = new StringWriter();
            doc.Save(sw);
            // The serialized text is encoded as UTF-8 and cached in xmlBytesCache before it is
            // written out.
            xmlBytesCache = System.Text.Encoding.UTF8.GetBytes(sw.ToString());
            // FileMode.Create truncates any existing file, so afterwards the file holds only the
            // current table.
            using (FileStream f = System.IO.File.Open(
            AppConfig.IntellModuleSetsPath, FileMode.Create))
            {
                f.Write(xmlBytesCache, 0, xmlBytesCache.Length);
                f.Close();

            }
        }
    }
}
