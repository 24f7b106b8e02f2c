/*
 * Keeps the accumulated seconds per module name in memory, loads them once from the saved XML, and
 * writes them back on Save. AddModuleTime sets IsDirty. Save serializes to xmlBytesCache and
 * writes the file but leaves IsDirty and IsLocked to its callers. Load does nothing if the file
 * name is already in GUConfig.hasLoadSet, and it sets IsReady whether or not data was found.
 */
using System;
using UnityEngine;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace GlobalUtility
{
    /// <summary>
    /// 用户数据: 各模块的累计使用时间(秒)
    /// </summary>
    public static class GUDataSets
    {
        /// <summary>
        /// 文件是否已经准备好了
        /// </summary>
        public static bool IsReady = false;

        /// <summary>
        /// 配置档已经发生变化
        /// </summary>
        public static bool IsDirty = false;

        /// <summary>
        /// 正在保存,现在不能保存
        /// </summary>
        public static bool IsLocked = false;

        /// <summary>
        /// 模块名 -> 累计使用时间(秒)
        /// </summary>
        public static Dictionary<string, float> dicModuleTime = new Dictionary<string, float>();

        /// <summary>
        /// Last serialized bytes from Save; null until Save first runs.
        /// </summary>
        public static byte[] xmlBytesCache = null;

        /// <summary>
        /// 累加模块使用时间
        /// </summary>
        public static void AddModuleTime(string name, float time)
        {
            if (dicModuleTime.ContainsKey(name))
            {
                dicModuleTime[name] += time;
            }
            else
            {
                dicModuleTime.Add(name, time);
            }
            IsDirty = true;
        }

        /// <summary>
        /// 加载配置档
        /// </summary>
        public static void Load()
        {
            // Takes only the part after the last slash, "GUDataSets.xml.bytes", as both the
            // hasLoadSet key and the name passed to WebResources.LoadText.
            string propertyname = AppConfig.GUDataSetsPath.Substring(AppConfig.GUDataSetsPath.LastIndexOf("/") + 1);
            if (GUConfig.hasLoadSet.Contains(propertyname))
            {
                return;
            }
            // Marked loaded before reading, so a failed parse is not retried on a later call.
            GUConfig.hasLoadSet.Add(propertyname);

            string rule = WebResources.LoadText(propertyname);
            if (rule == null)
            {
                //没有数据，从空开始
                IsReady = true;
                return;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the file are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(rule);
            XmlNodeList nodeList = doc.SelectNodes("Sets/Module");
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Assigns through the indexer, so a duplicate module name keeps the last time; a
                // node missing either attribute throws.
                dicModuleTime[nodeList[i].Attributes["name"].Value] = Convert.ToSingle(nodeList[i].Attributes["time"].Value);
            }

            IsReady = true;
        }

        /// <summary>
        /// 保存到本地文件中
        /// </summary>
        public static void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement sets = doc.CreateElement("Sets");
            doc.AppendChild(sets);

            foreach (var item in dicModuleTime.Keys)
            {
                XmlElement el = doc.CreateElement("Module");
                sets.AppendChild(el);

                el.SetAttribute("name", item);
                // Written with float.ToString and read back with Convert.ToSingle, both using the
                // current culture.
                el.SetAttribute("time", dicModuleTime[item].ToString());
            }
            StringWriter strFS = new StringWriter();
            doc.Save(strFS);
            xmlBytesCache = Encoding.UTF8.GetBytes(strFS.ToString());
            // FileMode.Create truncates an existing file, so the new set fully replaces the old
            // content.
            using (FileStream fs = File.Open(AppConfig.GUDataSetsPath, FileMode.Create))
            {
                fs.Write(xmlBytesCache, 0, xmlBytesCache.Length);
                fs.Close();
            }
        }
    }
}
