/*
 * Lists the built-in codes of one type as toggles, each covering a run of consecutive names. When
 * OK is pressed, it reports the names of all checked runs through OnMakeCode. Enter rebuilds the
 * toggles on every call, with only the first one checked. toggles and parts stay index-aligned so
 * OnClick_OK can map each toggle back to its names.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Codes{
    /// <summary>
    /// 编码选择: 把系统编码分段列出(数字每10个, 扑克每种花色, 字母每13个, 麻将每种), 勾选要训练的段, 确定后交出编码名
    /// </summary>
    public class CodeMaker : MonoBehaviour {
        // 顺序与编码集文件的ctype(0..4)一致
        public enum CodeType {
            Number,
            Poker,
            Letter,
            Mahjong,
            Custom,
        }

        public delegate void OnMakeCodeDelegate(string[] codeNames);
        public event OnMakeCodeDelegate OnMakeCode;

        Transform handle;
        Transform itemTmp;
        List<Toggle> toggles = new List<Toggle>();
        List<string[]> parts = new List<string[]>();

        void Awake() {
            handle = transform.FindChild("Handle");
            itemTmp = handle.FindChild("ItemTmp");
            itemTmp.gameObject.SetActive(false);
            transform.FindChild("OK").GetComponent<Button>().onClick.AddListener(OnClick_OK);
        }

        public void Enter(CodeType ct) {
            gameObject.SetActive(true);

            foreach (var t in toggles) {
                GameObject.DestroyImmediate(t.gameObject);
            }
            toggles.Clear();
            parts.Clear();

            string[] names = GetCodeNames(ct);
            // Slice sizes: Poker 52/13 gives 4 slices, Letter 26/13 gives 2, Mahjong 27/9 gives 3,
            // Number 110/10 gives 11, and Custom has no names, so it gets no slices.
            int size = ct == CodeType.Poker || ct == CodeType.Letter ? 13 : (ct == CodeType.Mahjong ? 9 : 10);
            for (int i = 0; i < names.Length; i += size) {
                // Min caps the last slice at the names remaining.
                string[] part = new string[Mathf.Min(size, names.Length - i)];
                System.Array.Copy(names, i, part, 0, part.Length);

                GameObject go = GameObject.Instantiate(itemTmp.gameObject);
                go.SetActive(true);
                // The object name is the slice index, matching its position in parts.
                go.name = parts.Count.ToString();
                go.transform.SetParent(handle);
                go.transform.localScale = Vector3.one;
                // The label shows the slice's first and last names, such as "0-9" or "a-m".
                go.transform.FindChild("Label").GetComponent<Text>().text = part[0] + "-" + part[part.Length - 1];
                Toggle toggle = go.GetComponent<Toggle>();
                toggle.isOn = parts.Count == 0;

                toggles.Add(toggle);
                parts.Add(part);
            }
        }

        public void Leave() {
            gameObject.SetActive(false);
        }

        void OnClick_OK() {
            List<string> codeNames = new List<string>();
            for (int i = 0; i < toggles.Count; i++) {
                if (toggles[i].isOn) {
                    codeNames.AddRange(parts[i]);
                }
            }
            // With nothing checked or no subscriber, nothing is reported and the panel stays open.
            if (codeNames.Count > 0 && OnMakeCode != null) {
                OnMakeCode(codeNames.ToArray());
            }
        }

        // 编码名与IMCfgKnowCodes一致
        static string[] GetCodeNames(CodeType ct) {
            List<string> names = new List<string>();
            switch (ct) {
            case CodeType.Number:
                // Numbers 0..99 followed by "00".."09", 110 names in all; the two-digit forms are
                // distinct strings from "0".."9".
                for (int i = 0; i < 100; i++) {
                    names.Add(i.ToString());
                }
                for (int i = 0; i < 10; i++) {
                    names.Add("0" + i);
                }
                break;
            case CodeType.Poker:
                names.AddRange(GlobalUtility.GUConfig.pokerChoice);
                break;
            case CodeType.Letter:
                for (char c = 'a'; c <= 'z'; c++) {
                    names.Add(c.ToString());
                }
                break;
            case CodeType.Mahjong:
                foreach (string kind in new string[] { "筒", "条", "万" }) {
                    foreach (char n in "一二三四五六七八九") {
                        names.Add(n + kind);
                    }
                }
                break;
            }
            return names.ToArray();
        }
    }
}
