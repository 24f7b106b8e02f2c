/*
 * Runs a multiple-choice quiz from an exam config, one question at a time. Awake finds the UI
 * children and wires their buttons once. Enter then resets the Over and Pass panels and shows
 * question 0 through CreateNext. OnSelect grades a click and marks the result. A wrong choice
 * shows the Over panel after 0.5 s, where Again restarts from question 0. A correct choice moves
 * to the next question after 0.5 s, and on the last question it stores 1 under the config's guid
 * and shows the Pass panel.
 */
using UnityEngine;
using UnityEngine.UI;
using xmlSets;

public class IMExam : IMMonoBase
{
    private static IMExam _This;
    /// <summary>
    /// Self returns whichever instance was constructed most recently.
    /// </summary>
    IMExam() { _This = this; }
    public static IMExam Self { get { return _This; } }


    xmlSets.IMCfgExam cfg;

    Text title;
    Text question;
    Button[] selections = new Button[4];

    Image[] right = new Image[4];
    Text[] ritext = new Text[4];

    Transform over;
    Transform pass;

    int curQuestion;

    void Awake()
    {
        transform.FindChild("Head").FindChild("Close").GetComponent<Button>().onClick.AddListener(OnReturn);
        title = transform.FindChild("Head").FindChild("Title").GetComponent<Text>();
        question = transform.FindChild("Question").FindChild("Text").GetComponent<Text>();

        Transform ans = transform.FindChild("Answer");

        for (int i = 0; i < selections.Length; i++)
        {
            // The lambda needs its own copy of the index. Capturing the shared loop variable i
            // would give every button the value 4 and index past the arrays.
            int idx = i;
            selections[i] = ans.FindChild("Toggle" + i).GetComponent<Button>();
            selections[i].onClick.AddListener(()=>OnSelect(idx));
            right[i] = selections[i].transform.FindChild("Background").FindChild("Checkmark").GetComponent<Image>();
            ritext[i] = selections[i].transform.FindChild("Background").FindChild("Text").GetComponent<Text>();
        }

        over = transform.FindChild("Over");
        over.FindChild("Return").GetComponent<Button>().onClick.AddListener(OnReturn);
        over.FindChild("Again").GetComponent<Button>().onClick.AddListener(OnAgain);
        over.gameObject.SetActive(false);

        pass = transform.FindChild("Pass");
        pass.gameObject.SetActive(false);
        pass.FindChild("Return").GetComponent<Button>().onClick.AddListener(OnReturn);

    }

    void OnReturn()
    {
        gameObject.SetActive(false);
        IntellModuleHome.Self.OnChlidReturn();
    }

    void OnAgain()
    {
        over.gameObject.SetActive(false);
        curQuestion = 0;
        CreateNext();
    }

    bool isWaitting;
    void OnSelect(int idx)
    {
        // Blocks further clicks once an answer is graded. After a wrong answer it stays set until
        // Again calls CreateNext.
        if (isWaitting) return;


        var Testcfg = cfg.listTest[curQuestion];

        // An option is correct only when its right entry is exactly "1". Several options may be
        // correct.
        if (Testcfg.right[idx] != "1")
        {
            right[idx].gameObject.SetActive(true);
            right[idx].color = new Color(0.823f, 0f, 0f, 1f);
            ritext[idx].color = Color.white;

            Invoke("Over", 0.5f);
        }
        else
        {
            curQuestion += 1;
            // With 3 questions, a correct answer on question index 2 makes curQuestion 3, which is
            // at least 3, so the quiz passes.
            if (curQuestion >= cfg.listTest.Count)
            {
                xmlSets.IntellModuleSets.Set(cfg.guid, 1);
                pass.gameObject.SetActive(true);
            }
            else
            {
                Invoke("CreateNext", 0.5f);
            }

        }

        // Marks every correct option in blue, limited to indices within the current question's
        // answer count.
        for (int i = 0; i < right.Length; i++)
        {
            if (i < Testcfg.answer.Length)
            {
                if (Testcfg.right[i] == "1")
                {
                    right[i].gameObject.SetActive(true);
                    right[i].color =    new Color(0f, 0.55f, 0.823f, 1f);
                    ritext[i].color = Color.white;

                }
            }
        }

        isWaitting = true;
    }

    void Over()
    {
        over.gameObject.SetActive(true);
    }

    void CreateNext()
    {
        // Clears the marks from the previous question before the next one is shown.
        for (int i = 0; i < right.Length; i++)
        {
            right[i].gameObject.SetActive(false);
            ritext[i].color = new Color(0f, 0.55f, 0.823f, 1f);
        }

        var Testcfg = cfg.listTest[curQuestion];

        question.text = Testcfg.quest;
        // Options past the answer count are hidden. For example, a question with 2 answers hides
        // Toggle2 and Toggle3.
        for (int i = 0; i < selections.Length; i++)
        {
            if (i < Testcfg.answer.Length)
            {
                selections[i].gameObject.SetActive(true);
                selections[i].transform.FindChild("Label").GetComponent<Text>().text = Testcfg.answer[i];
            }
            else
            {
                selections[i].gameObject.SetActive(false);
            }
        }

        isWaitting = false;

    }

    public override void Enter(xmlSets.IMCfgLine l, xmlSets.IMCfgBase c)
    {
        gameObject.SetActive(true);

        pass.gameObject.SetActive(false);
        over.gameObject.SetActive(false);

        line = l;
        cfg = c as xmlSets.IMCfgExam;
        // Every entry restarts the quiz from the first question.
        curQuestion = 0;


        title.text = cfg.name;
        CreateNext();
    }
}
