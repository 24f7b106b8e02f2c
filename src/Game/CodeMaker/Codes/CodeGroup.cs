/*
 * A code group, identified by guid, that keeps its codes in two structures: the Codes dictionary
 * for lookup by name and codeList for display and save order. Create and Remove update both
 * together. Each created code gets OnCodeNameChange as its rename callback, so the dictionary key
 * follows the code's name. Changes mark the group's code type dirty in CodeGroupSet. Each code
 * copies codeType when it is created, so codes made before codeType is set keep the earlier value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Codes{
    public class CodeGroup {
        public delegate void OnNameChangeDelegate(string old, string now);

        string guid;
        string name;
        string edit;

        public CodeMaker.CodeType codeType;

        public OnNameChangeDelegate OnNameChange;

        // 编码名 -> 编码
        public Dictionary<string, Code> Codes = new Dictionary<string, Code>();
        // 编码的先后顺序(显示/保存用)
        List<Code> codeList = new List<Code>();

        public Link LinkerSX = new Link();
        public Link LinkerLJ = new Link();
        public Log LogSX = new Log();
        public Log LogLJ = new Log();

        public CodeGroup(string guid) {
            this.guid = guid;
        }

        public string Guid {
            get {
                return guid;
            }
        }
        public string Name {
            get {
                return name;
            }
            set {
                if (name != value) {
                    if (OnNameChange != null) {
                        OnNameChange(name, value);
                    }
                    name = value;
                    CodeGroupSet.Self.SetDirty(codeType);
                }
            }
        }
        // "0" 系统编码, 不能增删改名
        public string Edit {
            get {
                return edit;
            }
            set {
                edit = value;
                CodeGroupSet.Self.SetDirty(codeType);
            }
        }

        public int Count {
            get {
                return Codes.Count;
            }
        }

        /// <summary>
        /// Names come from codeList, so they follow creation order rather than dictionary order.
        /// </summary>
        public ICollection Keys {
            get {
                List<string> keys = new List<string>();
                foreach (var code in codeList) {
                    keys.Add(code.Name);
                }
                return keys;
            }
        }

        public Code Create() {
            // Finds the first free placeholder: if "请编辑" and "请编辑1" already exist, the loop stops
            // at "请编辑2".
            string n = "请编辑";
            for (int i = 1; Contains(n); i++) {
                n = "请编辑" + i;
            }
            return Create(n);
        }

        public Code Create(string name) {
            // An existing name returns that code, so names stay unique in the group.
            if (Codes.ContainsKey(name)) {
                return Codes[name];
            }
            Code code = new Code(name, guid, codeType);
            code.OnNameChange = OnCodeNameChange;
            Codes.Add(name, code);
            codeList.Add(code);
            CodeGroupSet.Self.SetDirty(codeType);
            return code;
        }

        public Code Find(string name) {
            if (Codes.ContainsKey(name)) {
                return Codes[name];
            }
            return null;
        }

        /// <summary>
        /// An out-of-range index returns null rather than throwing.
        /// </summary>
        public Code Find(int index) {
            if (index >= 0 && index < codeList.Count) {
                return codeList[index];
            }
            return null;
        }

        public void Remove(string name) {
            if (Codes.ContainsKey(name)) {
                codeList.Remove(Codes[name]);
                Codes.Remove(name);
                CodeGroupSet.Self.SetDirty(codeType);
            }
        }

        public bool Contains(string name) {
            return Codes.ContainsKey(name);
        }

        public void OnRemove() {
            CodeGroupSet.Self.SetDirty(codeType);
        }

        /// <summary>
        /// Moves the entry from the old key to the new one; codeList holds the same object and
        /// needs no change. A now that already keys another code makes Add throw.
        /// </summary>
        void OnCodeNameChange(string old, string now) {
            if (Codes.ContainsKey(old)) {
                Code code = Codes[old];
                Codes.Remove(old);
                Codes.Add(now, code);
            }
        }
    }
}
