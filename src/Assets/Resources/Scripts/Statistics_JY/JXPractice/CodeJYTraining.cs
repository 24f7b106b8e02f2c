/*
 * Coordinates a drill across four child panels, Home, Question, Answer and Score, keeping one
 * shown at a time. Control moves from Home to Question through OnStartQuestion, from Question to
 * Answer through OnMemoryEnd, and from Answer to Score through OnAnswerOver. Each step copies data
 * forward: the shuffled questions go to Answer and Score, and the player's answers, times and link
 * table go to Score. Closing asks for confirmation while Question or Answer is shown, then hides
 * every panel and notifies ancestors.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GlobalUtility;

using Codes;

[RequireComponent(typeof(Canvas))]
public class CodeJYTraining : MonoBehaviour
{
    public bool isNeedSelfEnter = false;
    public TextAsset codeXml;
    public Text time;

    private Statistics_JY home = null;
    private Question_JY question = null;
    private Answer_JY answer = null;
    private Score_JY score = null;

    private Text title;

    private Codes.CodeGroup codeGroup = null;

    private float itemWidth = 100.0f;
    private float itemHeight = 80.0f;

    //私有
    private InputField.ContentType inputType;

    public float ItemWidth
    {
        set
        {
            itemWidth = value;
        }
    }

    public float ItemHeight
    {
        set
        {
            itemHeight = value;
        }
    }

    public InputField.ContentType InputType
    {
        set
        {
            inputType = value;
        }
    }

    void Awake()
    {
        // The panel components are added at runtime, so each child only needs the expected
        // sub-objects; all four start hidden.
        question = transform.FindChild("Question").gameObject.AddComponent<Question_JY>();
        answer = transform.FindChild("Answer").gameObject.AddComponent<Answer_JY>();
        score = transform.FindChild("Score").gameObject.AddComponent<Score_JY>();
        title = transform.FindChild("Title").FindChild("Title").GetComponent<Text>();
        home = transform.FindChild("Home").gameObject.AddComponent<Statistics_JY>();

        question.gameObject.SetActive(false);
        answer.gameObject.SetActive(false);
        score.gameObject.SetActive(false);
        home.gameObject.SetActive(false);

        // These handlers ignore the time arguments and read the times from the panel fields
        // instead.
        question.OnMemoryEnd += Question_OnMemoryEnd;
        answer.OnAnswerOver += EnterAnswer_OnAnswerOver;
        home.OnStartQuestion += EnterQuestion;

        Button btnClose = transform.FindChild("Title").FindChild("Button").GetComponent<Button>();
        btnClose.onClick.AddListener(delegate ()
        {
            OnClose();
        });
    }

    void Question_OnMemoryEnd(float memoryTime)
    {
        EnterAnswer();
    }

    /// <summary>
    /// Stores the group used by every later step and shows the Home panel for it.
    /// </summary>
    public void EnterHome(Codes.CodeGroup c)
    {
        codeGroup = c;
        title.text = "连接标签：" + c.Name;
        home.Enter(codeGroup);
    }

    public void EnterQuestion()
    {
        title.text = "记忆内容";
        question.codeGroup = codeGroup;

        question.itemWidth = itemWidth;
        question.itemHeight = itemHeight;

        question.OnEnter();

        if (answer.gameObject.activeInHierarchy)
        {
            answer.OnLeave();
        }

        if (score.gameObject.activeInHierarchy)
        {
            score.OnLeave();
        }

        if (home.gameObject.activeInHierarchy)
        {
            home.Leave();
        }
    }

    void EnterAnswer_OnAnswerOver(float answerTime)
    {
        EnterScore();
    }

    /// <summary>
    /// 回忆
    /// </summary>
    void EnterAnswer()
    {
        title.text = "回忆内容";
        answer.codeGroup = codeGroup;
        
        answer.itemWidth = itemWidth;
        answer.itemHeight = itemHeight;

        answer.inputType = inputType;

        // Must be assigned before answer.OnEnter, which builds the link table and answer slots
        // from it.
        answer.curQuestion = question.curQuestion;

        answer.OnEnter();

        if (question.gameObject.activeInHierarchy)
        {
            question.OnLeave();
        }

        if (score.gameObject.activeInHierarchy)
        {
            score.OnLeave();
        }
    }

    //结果

    void EnterScore_OnClick(string type)
    {
        if(type == "again")
        {
            EnterQuestion();
        }
    }
    void EnterScore()
    {
        title.text = "我的成绩";
        score.curQuestion = question.curQuestion;
        // Score compares these two arrays position by position.
        score.curAnswer = answer.myAnswer;

        score.memoryTime = question.memoryTime;
        score.answerTime = answer.answerTime;

        score.itemWidth = itemWidth;
        // Score cells use a fixed height of 120 rather than itemHeight.
        score.itemHeight = 120;

        score.codeGroupName = codeGroup.Name;
        // Passes the same dictionary object, so link times Score changes are also seen through
        // answer.dicLinker.
        score.dicLinker = answer.dicLinker;

        score.OnEnter();

        if (answer.gameObject.activeInHierarchy)
        {
            answer.OnLeave();
        }

        if (question.gameObject.activeInHierarchy)
        {
            question.OnLeave();
        }
    }

    //任务结束，当前任务作废
    public void OnClose()
    {
        // While Question or Answer is shown a round is in progress and a confirmation is asked;
        // from Score or Home the drill closes at once.
        if (question.isActiveAndEnabled || answer.isActiveAndEnabled)
        {
            UIAllCode.Self.MessageBox.ShowBox("训练进行中，确定要退出吗？", 0.1f, PopMessageBox.eCloseType.move_okcannel, delegate (object v)
            {
                Leave();
            }, null, null);
        }
        else
        {
            Leave();
        }
    }

    void Leave()
    {
        home.Leave();
        question.OnLeave();
        answer.OnLeave();
        score.OnLeave();

        // Notifies ancestors through OnReceiveMessage with a two-element string array whose second
        // element is empty.
        SendMessageUpwards("OnReceiveMessage", new string[2] { "OnXunlian_OnClose", string.Empty });
    }

    /// <summary>
    /// Set by the constructor, so it holds the most recently created instance.
    /// </summary>
    private static CodeJYTraining _This = null;
    public CodeJYTraining()
    {
        _This = this;
    }
    public static CodeJYTraining Self
    {
        get { return _This; }
    }

    /// <summary>
    /// Reads or writes the current instance's group; with no instance the getter returns null and
    /// the setter does nothing.
    /// </summary>
    public static Codes.CodeGroup selfCodeGroup
    {
        get
        {
            if (Self == null)
                return null;
            return Self.codeGroup;
        }
        set
        {
            if (Self != null)
                Self.codeGroup = value;
        }
    }
}
