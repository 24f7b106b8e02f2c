/*
 * Stores files in a reslib folder under the persistent data path, each named by the SHA-1 of its
 * content, and keeps the tagged hashes in tags.txt in the same folder. Instance creates an object
 * lazily. The constructor sets the static instance, creates the folder and reads any existing
 * tags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using UnityEngine;

namespace PRIBETRO.DraviRia
{
	//本地资源库：persistentDataPath/reslib/ 下以hash为文件名储存
	public class reslib_local : IResLib_Local
	{
		static reslib_local g_this;
		public static reslib_local Instance
		{
			get
			{
				if (g_this == null)
				{
					// The constructor assigns g_this itself, so the new object needs no storing
					// here.
					new reslib_local();
				}
				return g_this;
			}
		}

		string path;
		List<string> tags = new List<string>();

		public reslib_local()
		{
			g_this = this;
			path = Application.persistentDataPath + "/reslib/";
			Directory.CreateDirectory(path);
			if (File.Exists(path + "tags.txt"))
			{
				tags.AddRange(File.ReadAllLines(path + "tags.txt"));
			}
		}

		//hash对应的本地文件路径
		public string PrepareFile(string hash)
		{
			return path + hash;
		}

		public bool Exist(string file)
		{
			return File.Exists(PrepareFile(file));
		}

		public Stream Open(string file)
		{
			return File.OpenRead(PrepareFile(file));
		}

		public byte[] OpenAsBytes(string name)
		{
			return File.ReadAllBytes(PrepareFile(name));
		}

		public string OpenAsString(string name)
		{
			return Encoding.UTF8.GetString(OpenAsBytes(name));
		}

		public string Save(byte[] data)
		{
			string hash = ResLibTool.ComputeHashString(data);
			// Identical content gives the same hash, so saving the same bytes twice writes the
			// file only once.
			if (!Exist(hash))
			{
				File.WriteAllBytes(PrepareFile(hash), data);
			}
			return hash;
		}

		public void Tag(string hash)
		{
			if (tags.Contains(hash)) return;
			tags.Add(hash);
			// Rewrites the whole tag file for each new tag so the disk copy matches memory; a hash
			// already tagged causes no write.
			File.WriteAllLines(path + "tags.txt", tags.ToArray());
		}

		public ReadOnlyCollection<string> GetTags()
		{
			return tags.AsReadOnly();
		}
	}
}
