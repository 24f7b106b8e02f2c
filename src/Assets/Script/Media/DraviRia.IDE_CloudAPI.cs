/*
 * Declares three contracts for hash-addressed resources: a cloud store that saves bytes, checks
 * and loads hashes asynchronously and lists pending uploads; a per-user tag service with login;
 * and a local library that opens resources as a stream, bytes or a string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace PRIBETRO.DraviRia
{
	public interface IResCloud
	{
		//当hash新的资源上传完毕时
		event Action<string,Exception> onUploadCallback;
		//检查hash是否存在
		void ExistASync(string hash,Action<string,bool,Exception> onResult);
		//加载hash值的资源
		void LoadASync(string hash,Action<string,int,Exception> onResult,bool bForce);
		//返回hash
		string Save(byte[] data);
		//设置是否同步下载
		void SetSyncDownload(bool state);
		//设置是否同步上传
		void SetSyncUpload(bool state);
		//返回未上传资源列表
		IList<string> GetUploadList();
	}
	
	public interface ITagCloud
	{
		void LoginAsync(string user,string pass,Action<string,bool,Exception> onLoginCallback);
		//该用户以tag的形式,为管理的任何一个数据格,加上一种注解语意(与数据hash绑定)
		void Tag(string hash,Action<string,Exception> onTagCallback);
		//获取最后的标签
		string GetLastTag();
		//获取云端标签
		void GetCloudTagAsync(string user,Action<string,IList<string>,Exception> onGetCallback);
	}
	//本地资源包，只是hash库和资源的对应关系，读取dll和bytes等其它文件
	public interface IResLib_Local
	{
		//判断当hash对应的资源是否存在
		bool Exist(string file);
		//根据hash值打开资源流！
		Stream Open(string file);
		byte[] OpenAsBytes(string name);
		string OpenAsString(string name);
		/// <summary>
		/// Returns a string, matching IResCloud.Save, which is documented as returning the hash.
		/// </summary>
		string Save(byte[] data);
		//当用户需要一个资源时生成一个hash值对应库储存
		void Tag(string hash);
		System.Collections.ObjectModel.ReadOnlyCollection<string> GetTags();
	}
}
