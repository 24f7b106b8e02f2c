/*
 * A named code in a code group, holding an ordered list of labels whose first entry is the main
 * label. Adding or removing a label, or renaming the code, marks its code type dirty through
 * CodeGroupSet. A rename first calls OnNameChange so the owner can rekey its lookup. Labels are
 * found by name when created and by guid when removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Codes{
    public class Code {
        public delegate void OnCodeNameChangeDelegate(string old, string now);

        string name;
        string group;
        CodeMaker.CodeType codeType;
        // 标签, 第一个是主标签
        List<Lable> lables = new List<Lable>();

        public OnCodeNameChangeDelegate OnNameChange;

        public Code(string name, string group, CodeMaker.CodeType codeType) {
            this.name = name;
            this.group = group;
            this.codeType = codeType;
        }

        public string Name {
            get {
                return name;
            }
            set {
                // The callback runs while name still holds the old value; CodeGroup relies on this
                // to find the old key.
                if (name != value) {
                    if (OnNameChange != null) {
                        OnNameChange(name, value);
                    }
                    name = value;
                    CodeGroupSet.Self.SetDirty(codeType);
                }
            }
        }

        // 所属编码组的guid
        public string Group {
            get {
                return group;
            }
        }

        public Lable Lable {
            get {
                // Null when the code has no labels.
                return lables.Count > 0 ? lables[0] : null;
            }
        }

        public List<Lable> LableList {
            get {
                return lables;
            }
        }

        public int LableCount {
            get {
                return lables.Count;
            }
        }

        /// <summary>
        /// Returns the label at index directly; an index outside 0..LableCount-1 throws.
        /// </summary>
        public Lable GetRandomLable(int index) {
            return lables[index];
        }

        public ICollection Keys {
            get {
                List<string> keys = new List<string>();
                foreach (var l in lables) {
                    keys.Add(l.Name);
                }
                return keys;
            }
        }

        /// <summary>
        /// Label names are unique within a code: an existing name returns the existing label and
        /// allocates nothing.
        /// </summary>
        public Lable Create(string name) {
            if (Contains(name)) {
                return Find(name);
            }
            return Add(LableSet.Self.Alloc(), name);
        }

        public Lable Create(string name, string guid) {
            if (Contains(name)) {
                return Find(name);
            }
            return Add(new Lable(guid), name);
        }

        /// <summary>
        /// Stamps the label with this code's type and the given name before adding it.
        /// </summary>
        Lable Add(Lable l, string name) {
            l.codeType = codeType;
            l.Name = name;
            lables.Add(l);
            CodeGroupSet.Self.SetDirty(codeType);
            return l;
        }

        public Lable Find(string name) {
            foreach (var l in lables) {
                if (l.Name == name) {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first label with the guid is removed; an unknown guid changes nothing and marks
        /// nothing dirty.
        /// </summary>
        public void Remove(string guid) {
            for (int i = 0; i < lables.Count; i++) {
                if (lables[i].Guid == guid) {
                    lables.RemoveAt(i);
                    CodeGroupSet.Self.SetDirty(codeType);
                    return;
                }
            }
        }

        public bool Contains(string name) {
            return Find(name) != null;
        }
    }
}
