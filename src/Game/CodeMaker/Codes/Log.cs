/*
 * Keeps per-day usage records, each with summed use time, a score and a month-day stamp. The
 * overloads taking a tp string fold a new result into today's record, found or created by GetTag,
 * which trims the list once it exceeds maxItems; the overloads taking a day append a record
 * directly, as the loader does, with no trim.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Codes{
    public class Log {
        public class Item {
            public float usetime;
            public float score;
            public int lastday;
            public float ex1;

            /// <summary>
            /// 获取本次随想时间
            /// </summary>
            /// <returns></returns>
            public string GetDate() {
                // lastday is stored as month*100 + day, so 1225 gives month 12, day 25 and the
                // text "12-25".
                int mont = lastday/100;
                int day = lastday%100;
                return string.Format("{0}-{1}",mont,day);
            }

            /// <summary>
            /// Whole hours and remaining minutes from usetime in seconds: 3725 gives "01:02". A
            /// time under one minute shows "00:01" instead of "00:00".
            /// </summary>
            public string GetUTDate() {
                int h = (int)usetime / 3600;
                int m = ((int)(usetime % 3600) / 60);

                return string.Format("{0:D2}:{1:D2}", h, (h == 0 && m == 0 ? 1 : m));
            }
        }
        public static int maxItems = 10;
        public List<Item> listItems = new List<Item>();
        public Log() {

        }

        public int Count {
            get {
                return listItems.Count;
            }
        }

        public Item Create(string name, string to, string time) {
            Item node = new Item();
            return node;
        }

        public void Add(float ut,float s,int day) {
            Item node = new Item();
            node.usetime = ut;
            node.score = s;
            node.lastday = day;

            listItems.Add(node);
        }
        public void Add(float ut, float s, int day,float ex1) {
            Item node = new Item();
            node.usetime = ut;
            node.score = s;
            node.lastday = day;
            node.ex1 = ex1;
            listItems.Add(node);
        }

        /// <summary>
        /// Adds ut to today's use time. tp "=" replaces the score, "&gt;" keeps the higher and
        /// "&lt;" the lower; any other tp leaves the score alone. A record just created by GetTag
        /// starts at score 0, so "&gt;" takes any positive score.
        /// </summary>
        public void Add(float ut, float s, string tp) {
            var tag = GetTag();
            tag.usetime += ut;
            if (tp == "=") {
                tag.score = s;
            }else if (tp == ">") {
                if (s > tag.score) {
                    tag.score = s;
                }
            }
            else if (tp == "<") {
                if (s < tag.score) {
                    tag.score = s;
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but also overwrites ex1 whatever tp is.
        /// </summary>
        public void Add(float ut, float s,float ex1, string tp) {
            var tag = GetTag();
            tag.usetime += ut;
            tag.ex1 = ex1;            
            if (tp == "=") {
                tag.score = s;
            }
            else if (tp == ">") {
                if (s > tag.score) {
                    tag.score = s;
                }
            }
            else if (tp == "<") {
                if (s < tag.score) {
                    tag.score = s;
                }
            }
        }

        /// <summary>
        /// True only above maxItems, so a list of exactly maxItems records is not full.
        /// </summary>
        public bool HasFull() {
            return listItems.Count > maxItems;
        }

        /// <summary>
        /// Month and day only, so the same calendar day in another year matches the same record.
        /// </summary>
        int GetDay() {
            return (System.DateTime.Now.Month * 100 + System.DateTime.Now.Day);
        }
        /// <summary>
        /// Returns the first record in list order stamped with today; otherwise a new one is
        /// appended, and if that takes the list past maxItems the first record in the list is
        /// removed. With the default 10, adding an eleventh record drops the count back to ten.
        /// </summary>
        public Item GetTag() {
            Item item = null;
            int day = GetDay();
            foreach (var _item in listItems) {
                if (day == _item.lastday) {
                    item = _item;
                    break;
                }
            }
            if (item == null) {
                item = new Item();
                item.lastday = day;
                listItems.Add(item);
                if (HasFull()) {
                    listItems.RemoveAt(0);
                }
            }
            return item;
        }

        /// <summary>
        /// This and GetMaxScore start from 0, so an empty list or all-negative values give 0.
        /// </summary>
        public float GetMaxUseTime() {
            float result = 0.0f;
            foreach (var item in listItems) {
                if (result < item.usetime) {
                    result = item.usetime;
                }
            } 
            return result;
        }

        public float GetMaxScore() {
            float result = 0.0f;
            foreach (var item in listItems) {
                if (result < item.score) {
                    result = item.score;
                }
            }
            return result;
        }

        public void Clear () {
            listItems.Clear();
        }
    }
}
