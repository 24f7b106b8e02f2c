/*
 * Static helpers for local files: reading text after an existence check, checking a file under the
 * resource root against an MD5 hex string, and writing bytes after creating the parent folder.
 */
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// 本地资源文件的读写
/// </summary>
public static class IFileInfo
{
    /// <summary>
    /// 读文本文件, 文件不存在返回false
    /// </summary>
    public static bool LoadString(string fname, out string str)
    {
        str = null;
        if (!File.Exists(fname))
            return false;

        str = File.ReadAllText(fname);
        return true;
    }

    /// <summary>
    /// 资源根路径下的文件是否存在且md5一致
    /// </summary>
    public static bool Exists(string path, string md5)
    {
        string full = ResourceManager.RootResourceDir() + "/" + path;
        if (!File.Exists(full))
            return false;

        using (MD5 m = MD5.Create())
        {
            byte[] hash = m.ComputeHash(File.ReadAllBytes(full));
            // The hash is turned into lowercase hex with the dashes removed, and md5 is lowercased
            // too, so either case matches; a null md5 throws at ToLower.
            return System.BitConverter.ToString(hash).Replace("-", "").ToLower() == md5.ToLower();
        }
    }

    public static void SaveFile(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }
}
