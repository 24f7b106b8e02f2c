/*
 * Keeps per-guid records of string key/value pairs, each tagged with a label, in one shared
 * instance reached through Self. Set and its wrappers create a record on first use, store the
 * values, stamp last_update and raise IsDirty; while Enable is false every Set call is ignored.
 */
using UnityEngine;
using System.Collections;

namespace Codes{
    public class CommonSet {
        public class Common {
            public string lable;
            public Hashtable kvs = Hashtable.Synchronized(new Hashtable());
        }

        Hashtable common = Hashtable.Synchronized(new Hashtable());
        public bool IsDirty;
        bool enable = true;
        public CommonSet(){
        }
        public bool Enable {
            get { return enable; }
            set { enable = value; }
        }

        public ICollection Keys {
            get {
                return common.Keys;
            }
        }

        /// <summary>
        /// Returns null for an unknown guid rather than throwing.
        /// </summary>
        public Common Get(string guid) {
            if (common.Contains(guid)) {
                return (Common)common[guid];                
            } 
            return null;
        }


        public void Remove(string guid) {
            if (common.Contains(guid)) {
                common.Remove(guid);
            }
        }        

        public void SetCodes(string guid,string key, string value) {
            Set("codes", guid, key, value);
        }

        public void SetCodeGroup(string guid, string key, string value) {
            Set("code_group", guid, key, value);
        }

        /// <summary>
        /// The label is overwritten on every call, so the last caller's label wins for a guid.
        /// last_update is the local time as 17 digits, year down to milliseconds, and replaces any
        /// value a caller stored under that key.
        /// </summary>
        public void Set(string lable,string guid, string key, string value) {
            if (enable) {                
                Common com;
                if (common.Contains(guid))
                    com = (Common)common[guid];
                else {
                    com = new Common();
                    common.Add(guid, com);
                }

                com.lable = lable;
                com.kvs[key] = value;
                com.kvs["last_update"] = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Keys and values are paired by index; value must be at least as long as key, or the loop
        /// throws part way after some pairs are already stored. The pairs are written before
        /// last_update, so that key always ends up holding the timestamp.
        /// </summary>
        public void Set(string lable,string guid, string[] key, string[] value) {
            if (enable) {
                Common com;
                if (common.Contains(guid))
                    com = (Common)common[guid];
                else {
                    com = new Common();
                    common.Add(guid, com);
                }
                for (int i = 0; i < key.Length; i++) {
                    com.kvs[key[i]] =  value[i];                                    
                }
                com.lable = lable;
                com.kvs["last_update"] = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                IsDirty = true;
            }
        }

        public void SyncToServer() {
        }

        static CommonSet _This;
        public static CommonSet Self {
            get {
                if (_This == null)
                    _This = new CommonSet();
                return _This;
            }        
        }
    }
}
