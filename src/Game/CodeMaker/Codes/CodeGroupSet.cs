/*
 * Keeps one shared registry of code groups keyed by a string id, plus a table of per-type states
 * that get flagged dirty when a ready group of that type changes. Create returns the existing
 * group for a known id; otherwise it registers a new one and hooks its name-change callback so the
 * entry can be re-keyed. The Change methods look a group up by name rather than id, write codes,
 * linker entries or log values into it, then mark its type dirty. The constructor is private, so
 * all access goes through the lazily built Self instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Codes{
    public class CodeGroupSet {
        /// <summary>
        /// Every code type starts with its own state, so the ContainsKey check in SetDirty passes
        /// for each of these five types.
        /// </summary>
        public Dictionary<CodeMaker.CodeType, CodeGroupState> DicCodeGroupState = new Dictionary<CodeMaker.CodeType, CodeGroupState>() { { CodeMaker.CodeType.Number,new CodeGroupState()},
                                                                                                                                     {CodeMaker.CodeType.Poker,new CodeGroupState()},
                                                                                                                                     {CodeMaker.CodeType.Letter,new CodeGroupState()},
                                                                                                                                     {CodeMaker.CodeType.Mahjong,new CodeGroupState()},
                                                                                                                                     {CodeMaker.CodeType.Custom,new CodeGroupState()}
        };
        Dictionary<string, CodeGroup> codeGroups = new Dictionary<string, CodeGroup>();
        int idx;
        private CodeGroupSet() {
        }

        /// <summary>
        /// Only a state that is already ready gets flagged; a state that is not yet ready stays
        /// clean.
        /// </summary>
        public void SetDirty(CodeMaker.CodeType key) {
            if (DicCodeGroupState.ContainsKey(key) && DicCodeGroupState[key].IsReady) {
                DicCodeGroupState[key].IsDirty = true;
            }
        }

        public ICollection Keys {
            get {
                return codeGroups.Keys;
            }
        }

        public CodeGroup Create(string name) {
            return Create(name,CreateGuid(),CodeMaker.CodeType.Custom);
        }
        /// <summary>
        /// A duplicate id returns the stored group unchanged, and the name and type arguments are
        /// then ignored.
        /// </summary>
        public CodeGroup Create(string name, string guid,CodeMaker.CodeType tp) {
            if (codeGroups.ContainsKey(guid)) {
                return codeGroups[guid];
            }
            CodeGroup group = new CodeGroup(guid);
            codeGroups.Add(guid, group);
            group.codeType = tp;
            group.Name = name;
            group.OnNameChange = OnGroupNameChange;
            return group;
        }

        public CodeGroup Find(string guid) {
            if (codeGroups.ContainsKey(guid)) {
                return codeGroups[guid];
            }
            return null;
        }

        /// <summary>
        /// Linear scan that returns the first group in dictionary enumeration order whose Name
        /// matches, or null when none does.
        /// </summary>
        public CodeGroup FindByName(string nameTag) {
            foreach (string key in codeGroups.Keys) {
                if (nameTag == codeGroups[key].Name) {
                    return codeGroups[key];
                }
            }
            return null;
        }

        public void Remove(string guid) {
            if (codeGroups.ContainsKey(guid)) {
                // OnRemove runs while the group is still registered, so it can still be found by
                // id during that call.
                codeGroups[guid].OnRemove();      
                codeGroups.Remove(guid);
            }
        }

        void OnGroupNameChange(string old, string now) {
            if (codeGroups.ContainsKey(old)) {
                // Adding before removing keeps the entry reachable throughout; Add throws if the
                // new value is already a key.
                codeGroups.Add(now, codeGroups[old]);                
                codeGroups.Remove(old);
            }
        }

        /// <summary>
        /// Builds a millisecond timestamp followed by a three-digit counter from 001 to 999; when
        /// idx is 999, the next call resets it to 0 and appends 001.
        /// </summary>
        string CreateGuid() {
            if (idx >= 999) {
                idx = 0;
            }
            return System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + (++idx).ToString("D3");
        }

        public void ChangeCodeSX(string codeGroupName, Code[] _codeList) {
            var cg = FindByName(codeGroupName);
            if (cg != null) {
                for (int i = 0; i < _codeList.Length; i++) {
                    var nm = _codeList[i].Name;
                    // Each code is inserted into the sorted linker with its label time, then
                    // stored under its name, replacing any code with that name.
                    cg.LinkerSX.AddSort(nm, string.Empty, _codeList[i].Lable.Time);
                    if (cg.Codes.ContainsKey(nm))
                        cg.Codes[nm] = _codeList[i];
                    else
                        cg.Codes.Add(nm, _codeList[i]);
                    SetDirty(cg.codeType);
                }
            }
        }

        public void ChangeLog(string name, string tp, float ut, float s) {
            var cg = FindByName(name);
            if (cg != null) {
                // Any type other than SX or LJ logs nothing, but the group's type is still marked
                // dirty.
                if (tp == "SX") {
                    cg.LogSX.Add(ut, s, "=");
                }
                else if (tp == "LJ") {
                    cg.LogLJ.Add(ut, s, "=");
                }
                SetDirty(cg.codeType);
            }
        }

        public void ChangeCodeLJ(string codeGroupName, Dictionary<string, float> dicLinker) {
            var cg = FindByName(codeGroupName);
            if (cg != null) {                
                foreach (string key in dicLinker.Keys) {
                    var t = dicLinker[key];
                    // Only positive weights are used; the key is split at the first '&', so "A&7"
                    // gives label "A" and code "7".
                    if (t > 0.0f) {
                        int idx = key.IndexOf("&");
                        string lbl = key.Substring(0, idx);
                        string code = key.Substring(idx + 1);
                        cg.LinkerLJ.AddSort(lbl, code, t);
                        SetDirty(cg.codeType);
                    }
                }
            }
        }

        static CodeGroupSet _This;
        /// <summary>
        /// The instance is created on first access and reused for every later call.
        /// </summary>
        public static CodeGroupSet Self {
            get {
                if (_This == null)
                    _This = new CodeGroupSet();
                return _This;
            }
        }
    }
 
}
