/*
 * Holds one label's guid, name, image, description and time, plus its group and code names.
 * Changes to Name, Image, Desc and Time mark the label's codeType dirty in CodeGroupSet, while
 * Group, Code and Valid are recorded in CommonSet under the label's guid with the "codes" label.
 */
using UnityEngine;

namespace Codes{
    public class Lable {
        public delegate void OnLableNameChangeDelegate(string old, string now);

        string group;
        string code;
        string guid;
        string name;
        string image;
        string desc="描述";
        float time;

        /// <summary>
        /// Selects which type's set the Name, Image, Desc and Time setters mark dirty.
        /// </summary>
        public CodeMaker.CodeType codeType;

        public OnLableNameChangeDelegate OnLableNameChange;

        public Lable(string guid) {
            this.guid = guid;
        }

        public string Group {
            get {
                return group;
            }
            set {
                if (group != value) {
                    group = value;
                    CommonSet.Self.SetCodes(guid, "group", value);
                }
            }
        }
        public string Code {
            get {
                return code;
            }
            set {
                if (code != value) {
                    code = value;
                    CommonSet.Self.SetCodes(guid, "code", value);
                }
            }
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
                    // The handler runs before the field changes, so it gets the old and new names
                    // while Name still returns the old one; setting an equal name calls nothing.
                    if (OnLableNameChange != null) {
                        OnLableNameChange(name, value);
                    }
                    name = value;
                    CodeGroupSet.Self.SetDirty(codeType);                    
                }
            }
        }
        public string Image {
            get {
                return image;
            }
            set {
                // Unlike Name, this and the Desc and Time setters mark dirty even when the value
                // is unchanged.
                image = value;
                CodeGroupSet.Self.SetDirty(codeType);
            }
        }
        public string Desc {
            get {
                return desc;
            }
            set {
                desc = value;
                CodeGroupSet.Self.SetDirty(codeType);
            }
        }
        public float Time {
            get {
                return time;
            }
            set {
                time = value;
                CodeGroupSet.Self.SetDirty(codeType);
            }
        }

        /// <summary>
        /// Write-only: stores "1" or "0" under the valid key; LableSet sets it when labels enter
        /// and leave its pool.
        /// </summary>
        public bool Valid {
            set {
                CommonSet.Self.SetCodes(guid, "valid", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Records the new group name in CommonSet without changing the group field, unlike the
        /// Group setter.
        /// </summary>
        public void OnRenameGroup(string newName) {
            CommonSet.Self.SetCodes(guid, "group", newName);
        }
        public void OnRenameCode(string newName) {
            CommonSet.Self.SetCodes(guid, "code", newName);
        }
    }
}
