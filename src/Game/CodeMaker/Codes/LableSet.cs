/*
 * Pools Lable objects: Free marks a label invalid and queues it, and Alloc hands queued labels
 * back, marked valid, before creating new ones with a generated guid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Codes{
    public class LableSet {
        Queue removes = Queue.Synchronized(new Queue());

        int idx;
        public LableSet() {
            
        }

        public Lable Alloc() {
            if (removes.Count > 0) {
                // A reused label keeps its old guid, name and other fields.
                Lable l = (Lable)removes.Dequeue();
                l.Valid = true;
                return l;
            }
            return new Lable(CreateGuid());
        }

        public void Free(Lable l) {
            l.Valid = false;
            removes.Enqueue(l);
        }

        /// <summary>
        /// A 17-digit local timestamp plus a three-digit counter from 001 to 999; when idx reaches
        /// 999 it resets, so the next suffix is 001 again.
        /// </summary>
        string CreateGuid() {
            if (idx >= 999) {
                idx = 0;
            }
            return System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + (++idx).ToString("D3");
        }

        static LableSet _This;
        public static LableSet Self {
            get {
                if (_This == null)
                    _This = new LableSet();
                return _This;
            }
        }
    }
}
