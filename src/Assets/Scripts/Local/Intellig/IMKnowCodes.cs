/*
 * Runs a timed matching drill over a configured group of codes: each question shows one code,
 * either by its name or by a random label, and the player picks the match among six buttons. Enter
 * loads and sorts the codes. PreQuestion and Question then alternate through Invoke, with
 * SetAnswer filling the buttons and OnSelectAnswer scoring each pick. Each code keeps its last
 * answer time in Lable.Time, and allTime holds their sum, from which UpdatePro derives the
 * progress bar and the pass state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using com.tencent.bugly.unity3d;
using Codes;
using GlobalUtility;
using xmlSets;

public class IMKnowCodes : IMMonoBase
{
    /// <summary>
    /// Put on each answer button; result marks the correct slot, while answer holds the current
    /// question's index in codes for every slot.
    /// </summary>
    public class IMKnowCodesAnswer : MonoBehaviour
    {
        public bool result;
        public int answer;
    }

    IMKnowCodesAnswer[] answers = new IMKnowCodesAnswer[6];
    public Codes.Code[] codes;
    GameObject disable;
    Transform yes;
    Transform no;
    FlopEffect flopQuestion;

    UnityEngine.UI.Text timeTicks; // 用时
    RectTransform rtProgress;
    Text txtProgress;
    Transform passed;

    xmlSets.IMCfgKnowCodes cfg;

    float startTrainingTime = 0f;
    float questionTime = 0f;
    float allTime = 0f;
    float ttime = 0.1f;

    bool _continue = false;
    int curQuestionIndex = 0;
    /// <summary>
    /// Cap and penalty in seconds for one answer; a wrong pick always counts as this value.
    /// </summary>
    static float maxErrorTime = 10f;

    void Awake()
    {
        yes = transform.FindChild("Yes"); yes.localScale = GUConfig.scaleFontSizeV3;
        no = transform.FindChild("No"); no.localScale = GUConfig.scaleFontSizeV3;

        var top = transform.FindChild("Top");
        timeTicks = top.FindChild("time").GetComponent<Text>();
        flopQuestion = top.FindChild("Qeustion").FindChild("Qeustion").gameObject.AddComponent<FlopEffect>();
        flopQuestion.gameObject.AddComponent<WebImage>();

        var bottom = transform.FindChild("Bottom");
        var layout = bottom.GetComponent<GridLayoutGroup>();
        var rect = RectTransformUtility.PixelAdjustRect(bottom.GetComponent<RectTransform>(), bottom.GetComponent<Canvas>());

        // Splits the usable width into three equal square cells with two gaps, e.g. 330 wide with
        // 15 padding per side and 15 spacing gives (300 - 30) / 3 = 90.
        float length = rect.width - layout.padding.left - layout.padding.right;
        float width = (length - layout.spacing.x * 2) / 3f;
        layout.cellSize = new Vector2(width, width);

        top.FindChild("Qeustion").GetComponent<RectTransform>().sizeDelta = new Vector2(width * 1.2f, width * 1.2f);

        var btns = bottom.GetComponentsInChildren<Button>();
        for (int i = 0; i < answers.Length; i++)
        {
            // answer is declared inside the loop body, so each listener captures its own button.
            var answer = answers[i] = bottom.FindChild((i + 1).ToString()).FindChild("btn").gameObject.AddComponent<IMKnowCodesAnswer>();
            var btn = answer.GetComponent<Button>();
            btn.gameObject.AddComponent<WebImage>();
            btn.onClick.AddListener(() =>
            {
                OnSelectAnswer(answer);
            });
        }

        disable = transform.FindChild("Disable").gameObject;
        rtProgress = transform.FindChild("Middle").FindChild("Image").GetComponent<RectTransform>();
        txtProgress = transform.FindChild("Middle").GetComponentInChildren<Text>();
        passed = transform.FindChild("Passed");
        // Dismissing the pass panel sets _continue, which keeps UpdatePro from showing it again
        // until Enter clears the flag.
        passed.GetComponent<Button>().onClick.AddListener(() =>
        {
            passed.gameObject.SetActive(false);
            _continue = true;
        });
        passed.gameObject.SetActive(false);
    }

    void OnSelectAnswer(IMKnowCodesAnswer answer)
    {
        // Only a correct pick uses the time since questionTime; it is then clamped to
        // 0..maxErrorTime, so a 14 s correct answer counts as 10.
        float time = maxErrorTime;
        if (answer.result)
        {
            if (answer.answer >= 0 && answer.answer < codes.Length)
            {
                time = Time.time - questionTime;
            }

            // PreQuestion only schedules the next question, so the marker placed below stays
            // visible until SetAnswer hides it.
            PreQuestion();

            yes.SetParent(answer.transform, true);
            yes.localPosition = Vector3.zero;
            yes.gameObject.SetActive(true);
        }
        else
        {
            time = maxErrorTime;
            PreQuestion();

            no.SetParent(answer.transform, true);
            no.localPosition = Vector3.zero;
            no.gameObject.SetActive(true);
        }

        if (time > maxErrorTime) { time = maxErrorTime; }
        if (time < 0) { time = 0; }

        // Replaces this code's previous time in the running sum, keeping allTime equal to the sum
        // of all Lable.Time values, e.g. 30 - 4 + 2.5 = 28.5.
        allTime -= codes[answer.answer].Lable.Time;
        allTime += time;
        codes[answer.answer].Lable.Time = time;
        UpdatePro();
    }

    void Update()
    {
        int secands = (int)(Time.time - startTrainingTime);
        timeTicks.text = GlobalUtility.GUFunc.SecondToTime(secands);
    }

    void OnRetrun()
    {
        float lastLimitTime = allTime / codes.Length;
        var group = Codes.CodeGroupSet.Self.Find(cfg.groupid);
        Codes.CodeGroupSet.Self.ChangeCodeSX(group.Name, codes);
        Codes.CodeGroupSet.Self.ChangeLog(group.Name, "SX", Time.time - startTrainingTime, lastLimitTime);
    }

    void SetAnswer(int question, bool cname)
    {
        // The question shows the opposite form to the buttons: when cname is true it shows a label
        // and the buttons show code names.
        SetCode(flopQuestion.gameObject, !cname, codes[question]);

        List<int> maybe = new List<int>();
        for (int i = 0; i < codes.Length; i++) { maybe.Add(i); }
        // The question's code goes into one random slot; the other five take distinct codes drawn
        // without replacement from the rest, so at least six codes are needed.
        int correct = UnityEngine.Random.Range(0, answers.Length);

        maybe.RemoveAt(question);
        for (int i = 0; i < answers.Length; i++)
        {
            int target = question;
            if (i != correct)
            {
                int index = UnityEngine.Random.Range(0, maybe.Count);
                target = maybe[index];
                maybe.RemoveAt(index);
            }

            answers[i].result = i == correct;
            answers[i].answer = question;

            SetCode(answers[i].gameObject, cname, codes[target]);
        }

        yes.gameObject.SetActive(false);
        no.gameObject.SetActive(false);

        questionTime = Time.time;
    }

    void SetCode(GameObject obj, bool cname, Code code)
    {
        Text codeTxt = obj.transform.FindChild("Text").GetComponent<Text>();
        Text nameTxt = obj.transform.FindChild("Name").GetComponent<Text>();
        WebImage image = obj.GetComponent<WebImage>();

        if (cname)
        {
            codeTxt.text = code.Name;
            nameTxt.text = string.Empty;
            image.NewImage = null;
        }
        else
        {
            int val = UnityEngine.Random.Range(0, code.LableCount);
            Lable lable = code.GetRandomLable(val);
            codeTxt.text = string.Empty;
            nameTxt.text = lable.Name;
            image.NewImage = lable.Image;
        }
    }

    void UpdatePro()
    {
        // Progress measures how far the average time per code has fallen from maxErrorTime towards
        // cfg.time: with cfg.time 2, an average of 10 gives 0, 6 gives 0.5, 2 gives 1, and only an
        // average below 2 goes past 1 and passes.
        float lastLimitTime =  allTime / codes.Length;
        float start = maxErrorTime - cfg.time;
        float cur = lastLimitTime - cfg.time;
        float pro = (start - cur) / start;

        if (pro < 0) { pro = 0; }
        rtProgress.sizeDelta = new Vector2(Screen.width * pro, rtProgress.sizeDelta.y);
        txtProgress.text = string.Format("{0}%", (int)(pro * 100));

        if (pro > 1f && false == _continue)
        {
            passed.gameObject.SetActive(true);
            IntellModuleSets.Set(cfg.guid, 1f);
        }
    }

    void Question()
    {
        disable.SetActive(false);
        flopQuestion.FlopOpen(ttime);

        // Range(0, 100) returns 0 to 99, so the buttons show names for 49 of every 100 possible
        // draws.
        SetAnswer(curQuestionIndex, UnityEngine.Random.Range(0, 100) > 50);
        if (++curQuestionIndex >= codes.Length) { curQuestionIndex = 0; }
    }

    void PreQuestion()
    {
        flopQuestion.FlopCLose(ttime);
        disable.SetActive(true);
        // The disable overlay blocks further picks until Question runs after ttime.
        Invoke("Question", ttime);
    }

    public override void Enter(IMCfgLine l, IMCfgBase c)
    {
        gameObject.SetActive(true);
        passed.gameObject.SetActive(false);

        line = l;
        _continue = false;
        curQuestionIndex = 0;
        cfg = c as IMCfgKnowCodes;
        // Codes must be loaded before UpdatePro reads allTime and codes.Length.
        InitCodes();
        startTrainingTime = Time.time;

        PreQuestion();
        UpdatePro();
    }

    void InitCodes()
    {
        allTime = 0f;
        List<Code> codeList = new List<Code>();
        var group = CodeGroupSet.Self.FindByName(cfg.groupid);
        // A missing group is logged and reported through Bugly, and codes keeps what it held
        // before.
        if (group == null)
        {
            string errmsg = "未找到[CodeGroup]:" + cfg.groupid;
            Debug.LogError(errmsg);
            com.tencent.bugly.unity3d.Bugly.HandleException(new System.Exception(errmsg));
            return;
        }

        for (int i = 0; i < cfg.codes.Length; i++)
        {
            Code code = group.Find(cfg.codes[i]);
            if (null != code)
            {
                codeList.Add(code);
                allTime += code.Lable.Time;
            }
        }

        // Slowest stored time first, so the drill opens with the codes that were answered most
        // slowly last time.
        codeList.Sort((Code obj1, Code obj2) =>
        {
            if (obj1.Name == obj2.Name) { return 0; }

            float time1 = obj1.Lable.Time;
            float time2 = obj2.Lable.Time;
            if (time1 > time2) { return -1; }
            else if (time1 < time2) { return 1; }
            else if (time1 == time2) { return 0; }

            return 0;
        });

        codes = codeList.ToArray();
    }
}
