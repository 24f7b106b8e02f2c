/*
 * Holds up to maxLinkItems named links, each with a target and a time, kept in descending time
 * order by Sort so the last entry has the smallest time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Codes{
    public class Link {
        public class Item {
            public string name;
            public string to;
            public float time;
        }
        public static int maxLinkItems = 50;
        public List<Item> listItems = new List<Item>();
        public Link() {
            
        }

        public int Count {
            get {
                return listItems.Count;
            }
        }

        public Item Create(string name, string to,string time) {
            Item node = new Item();
            return node;
        }

        /// <summary>
        /// An existing name is updated in place whatever its time. A new name is appended while
        /// fewer than maxLinkItems exist; when full it overwrites the last entry only if its time
        /// is larger, which replaces the smallest time only when the list is sorted. Returns false
        /// when nothing changed; only AddSort re-sorts.
        /// </summary>
        public bool Add(string name,string to,float time) {
            int index = HasKey(name);
            if (index >= 0) {
                listItems[index].name = name;
                listItems[index].to = to;
                listItems[index].time = time;
                return true;
            }

            if (HasEmpty() == true) {
                Item node = new Item();
                node.name = name;
                node.to = to;
                node.time = time;
                listItems.Add(node);
                return true;
            }//没空位
            else {
                Item node = listItems[listItems.Count - 1];                
                if (time > node.time) {
                    node.name = name;
                    node.to = to;
                    node.time = time;
                    return true;
                }
            }            
            return false;
        }

        public void AddSort(string name, string to, float time) {            
            if (Add(name, to, time)) {
                Sort();
            }
        }

        public void Sort () {
            // Larger times come first, so times 2, 5, 3 sort to 5, 3, 2. List.Sort is not stable,
            // so entries with equal times may swap.
            listItems.Sort((Item l, Item r)=>{
                if(l.time<r.time){
                    return 1;
                }else if(l.time>r.time){
                    return -1;
                }
                return 0;
            });
        }

        public bool HasEmpty() {
            return listItems.Count < maxLinkItems;
        }

        /// <summary>
        /// Linear search by name; returns the index of the first match or -1.
        /// </summary>
        public int HasKey(string name) {
            for (int i = 0; i < listItems.Count; i++) {
                if (name == listItems[i].name) {
                    return i;
                }
            }
            return -1;
        }

        public Item Find(string guid) {
            return null;
        }

        public void Remove(string guid) {
           
        }
    }
}
