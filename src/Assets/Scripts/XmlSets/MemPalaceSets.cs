/*
 * Holds all memory-palace groups in a static dictionary keyed by group name, with each group
 * keeping an ordered list of labels. Load fills it once from an XML document of Sets/Group
 * elements with Lable children. Add, Remove, AddLable and RemoveLable change it and set IsDirty.
 * Save writes the whole dictionary back in the same shape, keeps the bytes in xmlBytesCache and
 * overwrites the file at AppConfig.MemPalaceSetPath.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System;

using System.Collections.Generic;
using GlobalUtility;

namespace xmlSets
{
    public class PalaceLable
    {
        public string guid;
        public string name;
    }

    public class PalaceGroup
    {
        public string guid;
        public string name;
        public string image;
        public string edit;

        public List<PalaceLable> Lables = new List<PalaceLable>();
    }

    public class MemPalaceSets
    {
        public static bool IsReady = false;

        public static bool IsDirty = false;

        public static bool IsLocked = false;

        /// <summary>
        /// Keys are group names, so a name must be unique; Load and Add throw ArgumentException on
        /// a duplicate.
        /// </summary>
        public static Dictionary<string, PalaceGroup> palaceGroups = new Dictionary<string, PalaceGroup>();

        /// <summary>
        /// Base text for generated group names, to which GetDefName appends a number.
        /// </summary>
        public static string defName = "请编辑";

        /// <summary>
        /// UTF-8 bytes of the most recent Save.
        /// </summary>
        public static byte[] xmlBytesCache = null;

        public static void Load ()
        {
            // Only the part after the last '/' is used as the resource name and load key. For
            // example, "a/b/sets.xml" gives "sets.xml".
            string lPath = AppConfig.MemPalaceSetPath.Substring(AppConfig.MemPalaceSetPath.LastIndexOf("/") + 1);
            // The name is recorded before loading, so each file name is loaded at most once per
            // run.
            if (GUConfig.hasLoadSet.Contains(lPath))
            {
                return;
            }
            GUConfig.hasLoadSet.Add(lPath);
            string mCodePalacesDataSet = WebResources.LoadText(lPath);
            // When WebResources.LoadText returns null, the text is taken from a TextAsset loaded
            // through WebResources instead.
            if (mCodePalacesDataSet == null)
            {
                mCodePalacesDataSet = WebResources.Load<TextAsset>(lPath).text;
            }
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            xml.XmlResolver = null;
            xml.LoadXml(mCodePalacesDataSet);

            XmlNodeList groups = xml.SelectNodes("Sets/Group");
            for (int i = 0; i < groups.Count; i++)
            {
                PalaceGroup mCodePalace = new PalaceGroup();
                // Each of these attributes must be present; a missing one makes Attributes[...]
                // return null and the Value read throws.
                mCodePalace.guid = groups[i].Attributes["guid"].Value;
                mCodePalace.name = groups[i].Attributes["name"].Value;
                mCodePalace.edit = groups[i].Attributes["edit"].Value;
                mCodePalace.image = groups[i].Attributes["image"].Value;

                XmlNodeList lables = groups[i].SelectNodes("Lable");
                for (int j = 0; j < lables.Count; j++)
                {
                    PalaceLable lable = new PalaceLable();
                    lable.guid = lables[j].Attributes["guid"].Value;
                    lable.name = lables[j].Attributes["name"].Value;
                    mCodePalace.Lables.Add(lable);
                }
                palaceGroups.Add(mCodePalace.name, mCodePalace);
            }

            // Set only after every group has been parsed.
            IsReady = true;
        }

        /// <summary>
        /// Scans names containing defName for the largest numeric suffix and returns defName plus
        /// that number plus one. For example, with suffixes "1", "3" and an empty one (skipped), it
        /// returns defName followed by 4; with no matches it returns defName followed by 1.
        /// Non-numeric suffixes are ignored.
        /// </summary>
        private static string GetDefName ()
        {
            int maxNumber = 0;
            foreach (var group in palaceGroups.Values)
            {
                if (group.name.Contains(defName) == true)
                {
                    string number = group.name.Substring(defName.Length);
                    if (String.IsNullOrEmpty(number) == true)
                    {
                        continue;
                    }
                    int parsed;
                    if (int.TryParse(number, out parsed) && parsed > maxNumber)
                    {
                        maxNumber = parsed;
                    }
                }
            }
            return defName + (maxNumber + 1);
        }

        public static bool CanUseName (string name)
        {
            return !palaceGroups.ContainsKey(name);
        }

        private static string CreateGuid ()
        {
            // Uses the current tick count (100-nanosecond units) as text for the id.
            return System.DateTime.Now.Ticks.ToString();
        }

        /// <summary>
        /// New groups get a generated name, edit "1" and an empty image, and are marked dirty.
        /// </summary>
        public static PalaceGroup Add (string edit)
        {
            PalaceGroup group = new PalaceGroup();
            group.guid = CreateGuid();
            group.name = GetDefName();
            group.edit = "1";
            group.image = string.Empty;
            palaceGroups.Add(group.name, group);
            IsDirty = true;
            return group;
        }

        /// <summary>
        /// Removing an unknown name leaves the dictionary unchanged but still sets IsDirty.
        /// </summary>
        public static void Remove (string name)
        {
            IsDirty = true;
            palaceGroups.Remove(name);
        }

        /// <summary>
        /// Returns null when the group name is unknown. Otherwise it appends a label with a default
        /// name at the end of the list.
        /// </summary>
        public static PalaceLable AddLable (string name)
        {
            PalaceGroup group;
            if (palaceGroups.TryGetValue(name, out group))
            {
                PalaceLable lable = new PalaceLable();
                lable.guid = CreateGuid();
                lable.name = "请编辑名称";
                group.Lables.Add(lable);
                IsDirty = true;
                return lable;
            }
            return null;
        }

        public static void RemoveLable (string name, string lname)
        {

        }

        /// <summary>
        /// Out-of-range indices, including -1, are ignored, and IsDirty is set only when a label is
        /// actually removed.
        /// </summary>
        public static void RemoveLable (string name, int idx)
        {
            PalaceGroup group;
            if (palaceGroups.TryGetValue(name, out group))
            {
                if (idx < 0 || idx >= group.Lables.Count)
                {
                    return;
                }
                group.Lables.RemoveAt(idx);
                IsDirty = true;
            }
        }

        public static void Save ()
        {
            XmlDocument xml = new XmlDocument();
            // 创建类型声明节点  
            XmlDeclaration xmldecl = xml.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            XmlElement root = xml.CreateElement("Sets");
            xml.AppendChild(root);
            // Groups are written in the dictionary's enumeration order, while each group's labels
            // keep their list order.
            foreach (var key in palaceGroups.Keys)
            {
                XmlElement group = xml.CreateElement("Group");
                root.AppendChild(group);
                PalaceGroup palaceGroup = palaceGroups[key];
                group.SetAttribute("guid", palaceGroup.guid);
                group.SetAttribute("name", palaceGroup.name);
                group.SetAttribute("edit", palaceGroup.edit);
                group.SetAttribute("image", palaceGroup.image);

                foreach (var lable in palaceGroup.Lables)
                {
                    XmlElement xlabel = xml.CreateElement("Lable");
                    group.AppendChild(xlabel);
                    xlabel.SetAttribute("guid", lable.guid);
                    xlabel.SetAttribute("name", lable.name);
                }
            }

            StringWriter str = new StringWriter();
            xml.Save(str);
            xmlBytesCache = Encoding.UTF8.GetBytes(str.ToString());
            // FileMode.Create replaces any existing file, so the written file holds exactly the
            // cached bytes.
            using (FileStream fs = File.Open(AppConfig.MemPalaceSetPath, FileMode.Create))
            {
                fs.Write(xmlBytesCache, 0, xmlBytesCache.Length);
                fs.Close();
            }
        }

    }
}
