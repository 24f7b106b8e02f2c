/*
 * Builds one IMSetModule record store for each map guid in IntellModuleConfig.dicIMMaps and keeps
 * them in a static dictionary keyed by that guid.
 */
using UnityEngine;
using System.Collections.Generic;
using xmlSets;

namespace xmlSets
{
    /// <summary>
    /// 智能模块是三层结构
    /// 智能模块->（一个功能）-> 智能组 -> items
    /// 比如（一个功能）:数学实验室，科学实验室，培养情操
    /// 每个功能下面有数量不等的智能组，每个智能组下有多个items
    /// </summary>
    public class IntellModuleSetsEx
    {
        public static Dictionary<string, IMSetModule> dicSetModules = new Dictionary<string, IMSetModule>();
        
        public static void Load()
        {
            foreach (var mapGuid in IntellModuleConfig.dicIMMaps.Keys)
            {
                // The module, and with it its stored records, is loaded before the duplicate
                // check, so a guid that is already registered is loaded and then discarded.
                var setModule = IMSetModule.NewString(mapGuid);
                if (setModule == null)
                    continue;

                // A second Load call meets guids that are already present; these are logged and
                // the existing entries are kept.
                if (dicSetModules.ContainsKey(mapGuid))
                {
                    Debug.LogError(mapGuid + ",发生重复了,忽略");
                    continue;
                }

                dicSetModules.Add(mapGuid, setModule);
            }
        }
    }
}
