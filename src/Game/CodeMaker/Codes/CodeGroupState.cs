/*
 * Save-state flags for one code set file, plus the last serialized bytes of that file.
 */
using UnityEngine;

namespace Codes{
    /// <summary>
    /// 一种编码集(一个文件)的状态: 载入完成/有改动待保存/保存中/待上传的文件内容
    /// </summary>
    public class CodeGroupState {
        public bool IsReady;
        public bool IsDirty;
        public bool IsLocked;
        public byte[] xmlBytesCache;
    }
}
