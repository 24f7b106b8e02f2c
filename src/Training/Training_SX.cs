/*
 * Runs a timed quiz over the codes array: each question shows one code by name or by a random
 * label, and six buttons offer the right code and five others in the opposite form. Each right
 * answer records the time taken and moves on, while a wrong one sets that code's time to 10. When
 * trainingTime runs out, the time-over banner shows and OnTrainingEnd receives the times one
 * second later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Codes;

public class Training_SX : MonoBehaviour
{
    public Code[] codes;

    private Text countDown;
    private Transform timeOver;
    private GameObject disable;
    private FlopEffect flopQuestion;

    public float trainingTime = 20;
    private float[] codesTime;
    private float startTrainingTime;
    private float questionTime;

    /// <summary>
    /// Attached to each answer button; result marks the right choice and answer holds the index of
    /// the code being asked, shared by every button of a question.
    /// </summary>
    public class Answer : MonoBehaviour
    {
        public bool result;
        public int answer;
    };
    private Answer[] answers = new Answer[6];

    private int curQuestionIndex;

    void Awake()
    {
        Transform questions = transform.FindChild("Qeustion");
        countDown = questions.FindChild("CountDown").GetComponent<Text>();
        flopQuestion = questions.FindChild("Qeustion").FindChild("Qeustion").gameObject.AddComponent<FlopEffect>();
        flopQuestion.gameObject.AddComponent<WebImage>();


        Transform trans_answer = transform.FindChild("Answer");
        Button[] buttons = transform.FindChild("Answer").GetComponentsInChildren<Button>();
        // The answer variable is declared inside the loop, so each listener keeps its own button.
        for (int i = 0; i < answers.Length; i++) {
            Answer answer = answers[i] = trans_answer.FindChild((i+1).ToString()).FindChild("btn").gameObject.AddComponent<Answer>();
            Button button = answer.GetComponent<Button>();
            button.gameObject.AddComponent<WebImage>();
            button.onClick.AddListener(() => { OnSelectAnswer(answer); });
        }
        disable = trans_answer.FindChild("Disable").gameObject;

        timeOver = transform.FindChild("TimeOver");
    }

    void OnSelectAnswer(Answer answer)
    {
        // A new time is averaged with the stored one: 2.4 s then 1.6 s stores (2.4 + 1.6) / 2 =
        // 2.0. Only a right answer brings up the next question.
        if (answer.result) {
            if (answer.answer >= 0 && answer.answer < codesTime.Length) {
                float time = Time.time - questionTime;
                if (codesTime[answer.answer] == 0) {
                    codesTime[answer.answer] = time;
                }
                else {
                    codesTime[answer.answer] = (codesTime[answer.answer] + time)/2;
                }
            }
            PreQuestion();
        }
        else {
            Debug.Log(answer.result.ToString());
            codesTime[answer.answer] = 10;
        }
        if (codesTime[answer.answer] > 10) {
            codesTime[answer.answer] = 10;
        }
    }

    public void Enter()
    {
        gameObject.SetActive(true);
        codesTime = new float[codes.Length];
        for (int i = 0; i < codes.Length; i++) {
            codesTime[i] = 0;
        }
        timeOver.gameObject.SetActive(false);
        startTrainingTime = Time.time;
        WaitTimveOver();
        PreQuestion();
    }

    public void Leave()
    {
        curQuestionIndex = 0;
        CancelInvoke();
        gameObject.SetActive(false);
    }

    void WaitTimveOver()
    {
        if (!gameObject.activeInHierarchy)
            return;

        float endTrainingTime = startTrainingTime + trainingTime;
        if (endTrainingTime < Time.time) {
            countDown.text = "0";
            timeOver.gameObject.SetActive(true);
            Invoke("TimeOver", 1);
        }
        else {
            countDown.text = GlobalUtility.GUFunc.SecondToTime((int)(endTrainingTime - Time.time));
            Invoke("WaitTimveOver", 0.1f);
        }
    }

    public delegate void OnTrainingEndDelegate(float[] codeTime);
    public event OnTrainingEndDelegate OnTrainingEnd;
    void TimeOver()
    {
        OnTrainingEnd(codesTime);
    }

    private float flopTime = 0.1f;
    void PreQuestion()
    {
        flopQuestion.FlopCLose(flopTime);
        // Disable is shown while the card closes and hidden by Question after flopTime, when the
        // answer clock starts, so the flip is not timed.
        disable.SetActive(true);
        Invoke("Question", flopTime);
    }

    void Question()
    {
        disable.SetActive(false);
        flopQuestion.FlopOpen(flopTime);
        questionTime = Time.time;
        Question_ZN();
    }

    /// <summary>
    /// 题目生成是从小到大
    /// </summary>
    void Question_SX()
    {
        this.SetAnswer(curQuestionIndex, Random.Range(0, 100) > 50);

        if ((++curQuestionIndex) >= codes.Length) {
            curQuestionIndex = 0;
        }
    }

    /// <summary>
    /// 题目生成是随机
    /// </summary>
    void Question_SJ()
    {
        this.SetAnswer(Random.Range(0, codes.Length), Random.Range(0, 100) > 50);
    }

    /// <summary>
    /// 题目生成是正序
    /// </summary>
    void Question_ZN()
    {
        // Walks codes in order and wraps to 0 after the last; curQuestionIndex is reset only by
        // Leave, so a new Enter continues where the last session stopped.
        this.SetAnswer(curQuestionIndex, Random.Range(0, 100) > 50);

        if ((++curQuestionIndex) >= codes.Length) {
            curQuestionIndex = 0;
        }
    }

    /// <summary>
    /// cname picks the form of the answers and the question shows the other form; Random.Range(0,
    /// 100) &gt; 50 holds for 51 to 99, 49 of 100 draws.
    /// </summary>
    void SetAnswer(int question, bool cname)
    {
        SetCode(flopQuestion.gameObject, !cname, codes[question]);

        //擅出问题
        List<int> listRemainingIndexes = new List<int>();
        for (int i = 0; i < codes.Length; i++) {
            listRemainingIndexes.Add(i);
        }
        // Integer Random.Range excludes its upper bound, giving a slot from 0 to 5. The asked code
        // leaves the pool and each other option is drawn without replacement, so five codes must
        // remain, meaning at least six codes.
        int rightAnswerIndex = Random.Range(0, 6);
        listRemainingIndexes.RemoveAt(question);
        for (int k = 0; k < answers.Length; k++) {
            //随机选项
            int code = question;
            if (k != rightAnswerIndex) {
                int rIndex = Random.Range(0, listRemainingIndexes.Count);
                code = listRemainingIndexes[rIndex];
                listRemainingIndexes.RemoveAt(rIndex);
            }

            answers[k].result = (k == rightAnswerIndex);
            answers[k].answer = question;
            this.SetCode(answers[k].gameObject, cname, codes[code]);
        }
    }

    void SetCode(GameObject obj, bool cname, Code code)
    {
        Text text = obj.transform.FindChild("Text").GetComponent<Text>();
        Text nameText = obj.transform.FindChild("Name").GetComponent<Text>();
        WebImage webImg = obj.GetComponent<WebImage>();
        if (cname) {
            text.text = code.Name;
            nameText.text = string.Empty;
            webImg.NewImage = null;
        }
        else {
            // Picks an index from 0 to LableCount - 1 and shows that label's name and image; the
            // name form clears the image instead.
            int rindex = Random.Range(0, code.LableCount);
            Lable lable = code.GetRandomLable(rindex);
            text.text = string.Empty;
            nameText.text = lable.Name;
            webImg.NewImage = lable.Image;
        }
    }

    public bool IsTraining()
    {
        // True only while this object is active and both its Qeustion and Answer children are
        // active.
        if (!gameObject.activeInHierarchy)
            return false;

        // maybe another panle is open.
        Transform question = transform.FindChild("Qeustion");
        Transform answer = transform.FindChild("Answer");
        if (answer != null && question != null &&
            question.gameObject.activeInHierarchy &&
            answer.gameObject.activeInHierarchy)
            return true;

        return false;
    }
}
