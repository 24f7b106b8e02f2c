/*
 * Builds the course map section as the player starts it and drives it with clicks, Escape and
 * frames. Open resets every static that outlives a scene, writes a sets file that marks the given
 * guids finished, loads the bundle, and activates IntellModuleHome with isNeedLoadConfigs set;
 * these tests and CourseDrillTests both rely on it. Tests then read step name colours, progress
 * text, drill nodes under Moudles and values in IntellModuleSets to check locks, pass rules,
 * comparisons with the last try and saved records. The community page test serves a page from a
 * local HttpListener, points the web host at it through an environment variable, and clears that
 * variable afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using GlobalUtility;
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using Xunit;

/// <summary>The course map (issue 7, part A): IntellModuleHome with its route, intro and community page,
/// and the drills Video, Exam, KnowCodes, NumbersMemory and HtmlView, on the bundle's IntellModuleConfig.</summary>
public class CourseMapTests : SceneTests
{
    /// <summary>
    /// Colours of step names and line titles: Current marks the next open step, Finished a done
    /// one, and Closed a locked one.
    /// </summary>
    static readonly Color Current = new Color(1, 0, 0, 1), Finished = new Color(0, 0.4862745f, 0.7764706f, 1), Closed = new Color(0.2f, 0.2f, 0.2f, 0.2f);

    /// <summary>Forgets the statics that outlive a scene: the course config and records, the code sets, the video player.</summary>
    static void ResetStatics()
    {
        // The config dictionaries and the private hasLoadedCfg set are cleared together, so the
        // next Open loads its configs from the new scene's bundle.
        IntellModuleConfig.dicIMCfgs.Clear();
        IntellModuleConfig.dicIMLines.Clear();
        IntellModuleConfig.dicIMMaps.Clear();
        ((System.Collections.Generic.HashSet<string>)typeof(IntellModuleConfig).GetField("hasLoadedCfg", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        IntellModuleSets.dicItems.Clear();
        // Unlocked and not dirty, so the new scene's records start fresh.
        IntellModuleSets.IsDirty = IntellModuleSets.IsLocked = false;
        IntellModuleSetsEx.dicSetModules.Clear();
        GUConfig.hasLoadSet.Clear();
        // CodeGroupSet's private singleton is nulled by reflection.
        typeof(Codes.CodeGroupSet).GetField("_This", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        MemPalaceSets.IsDirty = GamesSets.IsDirty = GUDataSets.IsDirty = false;
        // Cleared so the video test sees only the video it starts itself.
        AndroidJavaObject.playingVideo = null;
    }

    /// <summary>The section as the Player starts it (bundle, isNeedLoadConfigs, AppMain.curModuleName = map), with records of finished steps.</summary>
    internal static Transform Open(Scene scene, string map, params string[] finished)
    {
        ResetStatics();
        // Guids ending in Video get value0 3, which counts as watched, as the video test shows
        // once 3 s is passed. Others get 1, which marks a drill passed. For example, "NM.Video"
        // writes value0="3".
        var sets = string.Concat(finished.Select(g => "<Item guid=\"" + g + "\" value0=\"" + (g.EndsWith("Video") ? 3 : 1) + "\" value1=\"0\" value2=\"0\"/>"));
        // Written before LoadBundle so the loaded sets include the finished steps.
        File.WriteAllText(Path.Combine(scene.DataPath, "IntellModuleSets.xml.bytes"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><Sets>" + sets + "</Sets>");
        scene.LoadBundle();
        AppMain.curModuleName = map;
        AppMain.mainPanel = scene.Canvas.transform.FindChild("MainPanel").gameObject;
        var node = scene.Canvas.transform.FindChild("IntellModule");
        Scene.Layout(node.gameObject, "IntellModule");
        // The node is inactive while the component is added, so Unity holds back its Awake until
        // activation, after isNeedLoadConfigs and curModuleName are set.
        node.gameObject.SetActive(false);
        node.gameObject.AddComponent<IntellModuleHome>().isNeedLoadConfigs = true;
        AppMain.SetMainPanelActive(false);
        node.gameObject.SetActive(true);
        // One frame runs Start and the first Update, which build the route.
        Engine.Frame();
        return node;
    }

    /// <summary>
    /// line is a child index of Handle, with 0 as the first line, and idx picks Item under that
    /// line's body.
    /// </summary>
    static Transform Step(Transform home, int line, int idx) { return home.FindChild("Home/Handle").GetChild(line).FindChild("body/Item" + idx); }
    static Color NameColor(Transform home, int line, int idx) { return Step(home, line, idx).FindChild("right/Name").GetComponent<Text>().color; }
    static string Progress(Transform home) { return Text(home.FindChild("Home/Handle/[Head]/Progress/Image/Text")); }
    static Transform Module(Transform home, string name) { return home.FindChild("Moudles/" + name); }

    [Fact]
    public void RouteShowsLinesStepsLocksAndProgressAndTheIntroPage()
    {
        using (var scene = new Scene())
        {
            // Only NM.Video is finished, so step 0 is Finished, step 1 is Current and step 2 is
            // Closed.
            var home = Open(scene, "IM.NumbersMemory", "NM.Video");
            var handle = home.FindChild("Home/Handle");
            Assert.Equal("第一阶段：认识数字编码", Text(handle.GetChild(0).FindChild("head/Title")));
            Assert.Equal("数字编码入门（100%）", Text(Step(home, 0, 0).FindChild("right/Name")));
            Assert.Equal("识记", Text(Step(home, 0, 1).FindChild("Tag/Text")));
            Assert.Equal(new[] { Finished, Current, Closed }, new[] { NameColor(home, 0, 0), NameColor(home, 0, 1), NameColor(home, 0, 2) });
            // the first step of the next line waits for the last step of this one
            Assert.Equal(Closed, NameColor(home, 1, 0));
            Assert.Equal(Closed, handle.GetChild(1).FindChild("head/Title").GetComponent<Text>().color);
            // 1 of the 4 steps of this map is finished, which gives 25%.
            Assert.Equal("25%", Progress(home));
            // Clicking a closed step opens no drill.
            Click(Step(home, 0, 2));
            Assert.False(home.FindChild("Moudles").gameObject.activeSelf);

            // Button1 switches to the intro page, which hides the progress, and Button0 switches
            // back to the route.
            Click(handle.FindChild("[Head]/Menu/Button1"));
            Assert.Equal("用数字编码把数字变成图像，再把图像串成故事来记忆。", Text(handle.GetChild(0).FindChild("info")));
            Assert.False(handle.FindChild("[Head]/Progress").gameObject.activeSelf);
            Click(handle.FindChild("[Head]/Menu/Button0"));
            Assert.Equal("识记编码0-9", Text(Step(home, 0, 1).FindChild("right/Name")));
        }
    }

    [Fact]
    public void CommunityPageShowsWhatLoadsAndStaysHiddenOnALoadError()
    {
        var listener = new HttpListener();
        // The port depends on the process id and falls between 18000 and 18999, so parallel test
        // processes are less likely to share it.
        int port = 18000 + Environment.ProcessId % 1000;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // Only one request is accepted. That is enough, because only the first pass reaches this
        // port.
        listener.BeginGetContext(r =>
        {
            var ctx = listener.EndGetContext(r);
            var page = Encoding.UTF8.GetBytes("<html>社区</html>");
            ctx.Response.OutputStream.Write(page, 0, page.Length);
            ctx.Response.Close();
        }, null);
        try
        {
            foreach (var ok in new[] { true, false })
            {
                // Nothing listens on port 1, so the second pass gets a load error.
                Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", "res.launcher.example=127.0.0.1:" + (ok ? port : 1));
                using (var scene = new Scene())
                {
                    var home = Open(scene, "IM.PIMemory");
                    Click(home.FindChild("Home/Handle/[Head]/Menu/Button2"));
                    var html = Module(home, "HtmlView");
                    Assert.Equal("社区", Text(html.FindChild("Head/Title")));
                    var web = html.FindChild("Html").GetComponent<UniWebView>();
                    Assert.Equal("http://res.launcher.example/res/html/community.html", web.url);
                    bool done = false;
                    web.OnLoadComplete += (w, success, error) => done = true;
                    // Polls for at most 500 × 10 ms = 5 s, running a frame each time so the
                    // completion callback can fire.
                    for (int i = 0; i < 500 && !done; i++) { Thread.Sleep(10); Engine.Frame(); }
                    // The page is shown only after a good load, and its content stays null on an
                    // error.
                    Assert.Equal(ok, web.shown);
                    Assert.Equal(ok ? "<html>社区</html>" : null, web.content);
                    Click(html.FindChild("Head/Close"));
                    Assert.False(html.gameObject.activeSelf);
                    Assert.True(home.FindChild("Home/Handle").gameObject.activeSelf);
                    // Reopening from the menu shows the same node again.
                    Click(home.FindChild("Home/Handle/[Head]/Menu/Button2"));
                    Assert.True(html.gameObject.activeSelf);
                }
            }
        }
        finally { Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", null); listener.Close(); }
    }

    [Fact]
    public void VideoAddsTheWatchedSecondsAndOpensTheNextStepWhenTheTimeIsReached()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.NumbersMemory");
            // 2.5 s already watched, which is below the 3 s that count as finished.
            IntellModuleSets.Set("NM.Video", 2.5f);
            Click(Step(home, 0, 0));
            Assert.True(Module(home, "Video").gameObject.activeSelf);
            Assert.Equal("http://res.launcher.example/res/video/numbers.mp4", AndroidJavaObject.playingVideo);
            // About 0.6 s more of playing.
            Thread.Sleep(600);
            // Escape on the player ends the video.
            Assert.True(AndroidJavaObject.Escape());
            // The frame adds the watched time: 2.5 + about 0.6 is just over 3, inside the asserted
            // range.
            Engine.Frame();
            Assert.InRange(IntellModuleSets.Get("NM.Video"), 3f, 5f);
            Assert.False(home.FindChild("Moudles").gameObject.activeSelf);
            Assert.Equal("数字编码入门（100%）", Text(Step(home, 0, 0).FindChild("right/Name")));
            Assert.Equal(Current, NameColor(home, 0, 1));
            // Only the video step is finished, so progress is still 1 of 4.
            Assert.Equal("25%", Progress(home));
        }
    }

    [Fact]
    public void ExamOverOnAWrongAnswerAgainRestartsAndAllRightPassesIntoTheNextLine()
    {
        using (var scene = new Scene())
        {
            // Video and Know are finished, so the Exam step opens.
            var home = Open(scene, "IM.NumbersMemory", "NM.Video", "NM.Know");
            Click(Step(home, 0, 2));
            var exam = Module(home, "Exam");
            Transform answer(int i) { return exam.FindChild("Answer/Toggle" + i); }
            Assert.Equal("数字编码中“00”的编码是？", Text(exam.FindChild("Question/Text")));
            // Answer 1 is wrong on the first question. The 0.6 s run lets the feedback end in the
            // Over page.
            Click(answer(1));
            Engine.Run(0.6f);
            Assert.True(exam.FindChild("Over").gameObject.activeSelf);
            Assert.Equal(0f, IntellModuleSets.Get("NM.Exam"));
            Click(exam.FindChild("Over/Again"));
            // Again restarts at the first question, where answer 0 is right.
            Assert.Equal("望远镜", Text(answer(0).FindChild("Label")));
            Click(answer(0));
            Engine.Run(0.6f);
            Assert.Equal("记忆数字时，通常几个数字编成一个编码？", Text(exam.FindChild("Question/Text")));
            // The second question has only three answers, so Toggle3 is hidden.
            Assert.False(answer(3).gameObject.activeSelf);
            Click(answer(1));
            // Passing shows the page at once and marks the step 1.
            Assert.True(exam.FindChild("Pass").gameObject.activeSelf);
            Assert.Equal(1f, IntellModuleSets.Get("NM.Exam"));
            Click(exam.FindChild("Pass/Return"));
            Assert.Equal(Current, NameColor(home, 1, 0));
            // Three of four steps are done, which gives 75%, and the next line's first step is now
            // Current.
            Assert.Equal("75%", Progress(home));
        }
    }

    [Fact]
    public void KnowCodesAsksTheNumberSetsCodesAndPassesWhenTheMeanTimeFallsBelowTheStepsTime()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.NumbersMemory", "NM.Video");
            Click(Step(home, 0, 1));
            var know = Module(home, "KnowCodes");
            var drill = know.GetComponent<IMKnowCodes>();
            // The drill's codes are compared by name, sorted, with "0" to "9".
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i.ToString()), drill.codes.Select(c => c.Name).OrderBy(n => n));
            var answers = Enumerable.Range(1, 6).Select(i => know.FindChild("Bottom/" + i + "/btn").GetComponent<IMKnowCodes.IMKnowCodesAnswer>()).ToArray();
            // Each pick waits 0.2 s first, so every answer takes about that long.
            Transform pick(bool right) { Engine.Run(0.2f); return answers.First(a => a.result == right).transform; }
            Click(pick(false));
            // A wrong answer leaves the shown share at 0%.
            Assert.Equal("0%", Text(know.FindChild("Middle/Text")));
            // all start at 10 s against a mean of 5 s: five quick answers are not enough, the sixth is
            for (int i = 0; i < 5; i++) Click(pick(true));
            Assert.False(know.FindChild("Passed").gameObject.activeSelf);
            Click(pick(true));
            Assert.True(know.FindChild("Passed").gameObject.activeSelf);
            Assert.Equal(1f, IntellModuleSets.Get("NM.Know"));
            // Leaving the passed page, then Escape, returns to the map, where the Exam step is now
            // Current.
            Click(know.FindChild("Passed"));
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.Equal(Current, NameColor(home, 0, 2));
        }
        // a step of six codes, one for each answer: four quick answers bring the mean below 5 s
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.NumbersMemory", "NM.Video");
            ((IMCfgKnowCodes)IntellModuleConfig.GetCfg("NM.Know")).codes = new[] { "0", "1", "2", "3", "4", "5" };
            Click(Step(home, 0, 1));
            var know = Module(home, "KnowCodes");
            var answers = Enumerable.Range(1, 6).Select(i => know.FindChild("Bottom/" + i + "/btn").GetComponent<IMKnowCodes.IMKnowCodesAnswer>()).ToArray();
            // With six codes, exactly one of the six answers is right each time. If each quick
            // answer leaves its code at about 0.2 s, four give (2×10 + 4×0.2)/6 ≈ 3.5 s, while
            // three would give (3×10 + 3×0.2)/6 ≈ 5.1 s.
            for (int i = 0; i < 4; i++) { Engine.Run(0.2f); Assert.Single(answers, a => a.result); Click(answers.First(a => a.result).transform); }
            Assert.True(know.FindChild("Passed").gameObject.activeSelf);
        }
    }

    [Fact]
    public void NumbersMemoryComparesWithTheLastTrySavesTheRecordAndFinishesOnlyAtTheNeededCount()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.NumbersMemory", "NM.Video", "NM.Know", "NM.Exam");
            // CodeAutoSave is added so the records reach the sets file.
            scene.Canvas.AddComponent<CodeAutoSave>();
            var nm = Module(home, "NumbersMemory");
            string Try(int wrong, float seconds)
            {
                Click(Step(home, 1, 0));
                Engine.Frame();
                Assert.True(nm.FindChild("Memory").gameObject.activeSelf);
                // The digits of this run, read while the memory page is up.
                var numbers = IMNMMain.Self.memContent[0];
                Engine.Run(seconds);
                Click(nm.FindChild("Memory/Menu/OK"));
                Engine.Frame();
                // The first `wrong` digits are shifted by one modulo 10 so they are wrong. For
                // example, 9 is answered as 0.
                for (int i = 0; i < 10; i++) Click(nm.FindChild("Answer/Selections/" + (numbers[i] + (i < wrong ? 1 : 0)) % 10));
                Engine.Run(seconds);
                Click(nm.FindChild("Answer/Menu/OK"));
                return Text(nm.FindChild("Performance/Result/Text"));
            }
            // 3 wrong of 10 gives 70%, with waits of 1.5 s.
            Assert.Contains("正确率：<color=green>70.00%</color>", Try(3, 1.5f));
            Assert.Equal(0f, IntellModuleSets.Get("NM.Mem"));
            Click(nm.FindChild("Head/Close"));
            // The step stays unfinished, so three of four steps done still reads 75%.
            Assert.Equal("75%", Progress(home));

            // All right, with waits of 3.5 s against the last try's 1.5 s.
            var result = Try(0, 3.5f);
            Assert.Contains("记忆数量：10", result);
            // Both times read 00:03 against 00:01, shown as -00:02, green for the memory time and
            // red for the answer time.
            Assert.Contains("记忆时间：<color=green>00:03</color> <color=green> -00:02</color>", result);
            Assert.Contains("回答时间：<color=green>00:03</color> <color=red> -00:02</color>", result);
            // 100.00 minus the last 70.00 gives 30.00.
            Assert.Contains("正确率：<color=green>100.00%</color><color=green> 30.00%</color>", result);
            Assert.Equal(1f, IntellModuleSets.Get("NM.Mem"));
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.Equal("100%", Progress(home));
            // One long frame of 5.5 s lets CodeAutoSave's interval pass, so the sets file gets
            // written.
            Engine.Frame(5.5f);
            // The record is read back through IMSetModule.NewString for the map's name.
            var saved = IMSetModule.NewString("IM.NumbersMemory").Get("10");
            Assert.Equal(10, saved.right);
            Assert.Contains("guid=\"NM.Mem\" value0=\"1\"", File.ReadAllText(AppConfig.IntellModuleSetsPath));
        }
    }

    [Fact]
    public void EscapeLeavesADrillToTheMapAndTheMapToTheMainPanelAndTheNextIconOpensItsOwnMap()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.NumbersMemory", "NM.Video", "NM.Know");
            Click(Step(home, 0, 2));
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.False(Module(home, "Exam").gameObject.activeSelf);
            Assert.True(home.FindChild("Home/Handle").gameObject.activeSelf);
            Assert.True(home.gameObject.activeSelf);
            Input.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.False(home.gameObject.activeSelf);
            Assert.True(AppMain.mainPanel.activeSelf);

            AppMain.curModuleName = "IM.PokerMemory";
            // The map's loads name a config that does not exist, and the map still builds.
            IntellModuleConfig.GetMap("IM.PokerMemory").loads = new[] { "NoSuchConfig" };
            // Reactivating the node rebuilds it for the new curModuleName.
            home.gameObject.SetActive(true);
            Engine.Frame();
            Assert.Equal("扑克记忆", Text(home.FindChild("Home/Handle/[Head]/Name")));
            Assert.Equal("扑克记忆入门", Text(home.FindChild("Home/Handle").GetChild(0).FindChild("head/Title")));
            // The poker map has no records here, so its progress reads 0%.
            Assert.Equal("0%", Progress(home));
        }
    }
}
