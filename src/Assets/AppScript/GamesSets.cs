/*
 * Keeps named score-and-time records in a static dictionary, reads them from a served XML file and
 * writes them back to a local one. GetData and SetValue create missing records, and changes raise
 * IsDirty. Load fills the dictionary once per file name, and Save turns every record into
 * Sets/Lable elements, caching the UTF-8 bytes before writing them out.
 */
using System;
using UnityEngine;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace xmlSets
{
	/// <summary>
	/// Games sets.
	/// 游戏相关
	/// </summary>
	public static class GamesSets
	{
		
		/// <summary>
		/// The is ready.
		/// 文件是否已经准备好了
		/// </summary>
		public static bool IsReady = false;
		
		/// <summary>
		/// The is dirty.
		/// 配置档已经发生变化
		/// </summary>
		public static bool IsDirty = false;
		
		/// <summary>
		/// The is locked.
		/// 配置档已经发生变化,但是跟游戏逻辑相关，现在不能保存
		/// </summary>
		public static bool IsLocked = false;
		
		/// <summary>
		/// Keyed by the name attribute of each Lable element; Load and GetData both add to it.
		/// </summary>
		public static Dictionary<string, Data> dicLables = new Dictionary<string, Data>();
		
		/// <summary>
		/// The bytes cache.
		/// </summary>
		public static byte[] xmlBytesCache = null;
		
		/// <summary>
		/// Any unknown name gets a new record with score and time 0, which is stored right away, so
		/// it is written on the next Save.
		/// </summary>
		public static Data GetData(string name)
		{
			if (dicLables.ContainsKey(name))
			{
				return dicLables[name];
			}
			else
			{
				Data d = new Data();
				dicLables.Add(name, d);
				return d;
			}
		}
		
		/// <summary>
		/// Only replaces an existing entry; an unknown name is ignored and IsDirty stays unchanged.
		/// </summary>
		public static void SetData(string name, Data v)
		{
			if (dicLables.ContainsKey(name))
			{
				dicLables[name] = v;
				IsDirty = true;
			}
		}
		
		
		/// <summary>
		/// tp 0 always overwrites, tp 1 keeps the higher score and any other value keeps the lower
		/// one. For example, with a stored score of 50 and tp 1, a score of 40 leaves the record as
		/// it is.
		/// </summary>
		public static Data SetValue(string name, int score, int time, int tp)
		{
			var v = GetData(name);
			if (tp == 0)//直接赋值
			{
				v.score = score;
				v.time = time;
				IsDirty = true;
			}
			else if (tp == 1)//大于才改变
			{
				if (score > v.score)
				{
					v.score = score;
					v.time = time;
					IsDirty = true;
				}
			}
			else//小于才改变
			{
				if (score < v.score)
				{
					v.score = score;
					v.time = time;
					IsDirty = true;
				}
			}
			
			return v;
		}
		
		/// <summary>
		/// 加载配置档
		/// </summary>
		public static void Load()
		{
			// The part after the last slash names the file; the hasLoadSet check lets only the
			// first call for that name go on.
			string propertyname = AppConfig.GamesSetsPath.Substring(AppConfig.GamesSetsPath.LastIndexOf("/") +1);
			if (GlobalUtility.GUConfig.hasLoadSet.Contains(propertyname))
			{
				return;
			}
			GlobalUtility.GUConfig.hasLoadSet.Add(propertyname);

			string rule = WebResources.LoadText(propertyname);

			if(rule == null)
			{
				//没有数据，不操作
				//ready不能设置为false，开始时不会判断判断是否会载完成
				IsReady = true;
				return;
			}
			
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(rule);
			XmlNodeList nodeList = doc.SelectNodes("Sets/Lable");
			for (int i = 0; i < nodeList.Count; i++)
			{
				var nd = new xmlSets.GamesSets.Data();
				
				var key = nodeList[i].Attributes["name"].Value;
				nd.score = Convert.ToInt32(nodeList[i].Attributes["score"].Value);
				nd.time = Convert.ToInt32(nodeList[i].Attributes["time"].Value);
				
				// Add throws if the name is already in the dictionary.
				dicLables.Add(key, nd);
			}
			
			IsReady = true;
		}
		
		/// <summary>
		/// 保存配置到本地文件中
		/// </summary>
		public static void Save()
		{
			XmlDocument doc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
			xmldecl.Encoding = "UTF-8";
			XmlElement sets = doc.CreateElement("Sets");
			doc.AppendChild(sets);
			
			//写入数据
			foreach (var item in dicLables.Keys)
			{
				XmlElement el = doc.CreateElement("Lable");
				sets.AppendChild(el);
				
				el.SetAttribute("name", item);
				el.SetAttribute("score", dicLables[item].score.ToString());
				el.SetAttribute("time", dicLables[item].time.ToString());
			}
			StringWriter strFS = new StringWriter();
			doc.Save(strFS);
			xmlBytesCache = System.Text.Encoding.UTF8.GetBytes(strFS.ToString());
			// FileMode.Create truncates any older file before the cached bytes are written.
			using (FileStream fs = File.Open(AppConfig.GamesSetsPath, FileMode.Create))
			{
				fs.Write(xmlBytesCache, 0, xmlBytesCache.Length);
				fs.Close();
			}
		}
		
		public class Data
		{
			/// <summary>
			/// 成绩
			/// </summary>
			public int score;

			/// <summary>
			/// 游戏时间
			/// </summary>
			public int time;
		}
	}
}
