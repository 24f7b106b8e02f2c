/*
 * Drives the Codes section through a Scene: a test may first write a custom group file, then opens
 * the section with Open, clicks and types along node paths built from List, Group, SX and JY, and
 * checks both the shown texts and the CodeGroupSet model found by group name. Open clears the
 * static singletons before every load, because they outlive a Scene and would otherwise carry one
 * test's sets into the next. Engine.Frame and Engine.Run move the game on between steps, and a
 * training round only ends once Engine.Run has passed the 30 s time the test picked. The last test
 * checks that changed sets reach their files and load back, also under a comma-decimal culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Codes;
using GlobalUtility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Codes section (issues 4 and 5): UICodeHome with its group list, code grid, labels, the familiarity (SX)
/// and link (JY) trainings, their statistics and charts, and CodeAutoSave, on the bundle's code sets.</summary>
public class CodesTests : SceneTests
{
    /// <summary>
    /// Paths below the CodeHome node: List is the page of groups, Group the panel of one opened
    /// group.
    /// </summary>
    const string List = "Handle/Pages/AllCode/UICodeGroupSet", Group = "AllCodeModule/UICodeGroup";
    /// <summary>
    /// The two training panels both sit under the group panel's Choises node, so they are reached
    /// only through an opened group.
    /// </summary>
    const string SX = Group + "/Choises/[Training-SXCode]", JY = Group + "/Choises/[Training-JYCode]";

    /// <summary>Forgets the statics that outlive a scene: the code sets, the loaded-set marks, the singletons.</summary>
    static void ResetStatics()
    {
        // Without this a new Scene in the same test process would still hold the marks of the
        // previous one.
        GUConfig.hasLoadSet.Clear();
        typeof(CodeGroupSet).GetField("_This", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // Each of these types must keep a static non-public field named _This; if one did not,
        // GetField would give null and SetValue would throw a NullReferenceException.
        foreach (var t in new[] { typeof(UICodeHome), typeof(UIAllCode), typeof(UICodeGroupSetMenu), typeof(ImageCloud), typeof(CodeAutoSave), typeof(CodeJYTraining), typeof(Answer_JY) })
            t.GetField("_This", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // CodeSXTraining keeps its instance in a field spelled with two underscores, so it is
        // reset on its own line.
        typeof(CodeSXTraining).GetField("__this", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>A custom group file in persistentDataPath: codes "name:label" and log items "usetime:score:lastday".</summary>
    static void CustomSet(Scene scene, string[] codes, string[] logSX = null, string[] logLJ = null)
    {
        // Each item string splits on ':' into usetime, score and lastday, so "30:80:1208" becomes
        // <Item usetime="30" score="80" lastday="1208"/>; a null list gives an empty element.
        string Log(string tag, string[] items) => "<" + tag + ">" + string.Concat((items ?? new string[0]).Select(i => i.Split(':'))
            .Select(p => "<Item usetime=\"" + p[0] + "\" score=\"" + p[1] + "\" lastday=\"" + p[2] + "\"/>")) + "</" + tag + ">";
        // One group with guid CG.T, named 测试 and marked edit="1"; each "name:label" code gets one
        // Lable with guid "L." plus the name and time="10", so "A:苹果" gives code A with label 苹果
        // and a starting time of 10.
        var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Sets><CodeGroupSet ctype=\"4\"><CodeGroup guid=\"CG.T\" name=\"测试\" edit=\"1\">"
            + string.Concat(codes.Select(c => c.Split(':')).Select(c => "<Code name=\"" + c[0] + "\"><Lable guid=\"L." + c[0] + "\" name=\"" + c[1] + "\" image=\"\" desc=\"\" time=\"10\"/></Code>"))
            + Log("LogSX", logSX) + Log("LogLJ", logLJ) + "</CodeGroup></CodeGroupSet></Sets>";
        // Must be written before Open, which loads the sets from this directory.
        File.WriteAllText(Path.Combine(scene.DataPath, "CodeGroupSet_Custom.xml.bytes"), xml);
    }

    /// <summary>The section as the Player starts it: the bundle, CodeAutoSave, UICodeHome with IsNeedInit and its main.prefab lines.</summary>
    static Transform Open(Scene scene)
    {
        // Cleared first so the bundle and files load into fresh singletons.
        ResetStatics();
        scene.LoadBundle();
        scene.Canvas.AddComponent<CodeAutoSave>();
        var node = scene.Canvas.transform.FindChild("CodeHome");
        Scene.Layout(node.gameObject, "CodeHome");
        // The node is made inactive before UICodeHome is added, so IsNeedInit is already true when
        // Unity runs the component's Awake and OnEnable, which it defers until the object is
        // active.
        node.gameObject.SetActive(false);
        node.gameObject.AddComponent<UICodeHome>().IsNeedInit = true;
        node.gameObject.SetActive(true);
        // A tenth of a second of frames lets the component build its lists before the test reads
        // them.
        Engine.Run(0.1f);
        return node;
    }

    /// <summary>
    /// Only active direct children count, so hidden clones left from earlier rebuilds are never
    /// returned.
    /// </summary>
    static Transform[] Shown(Transform t, string name) { return t.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.name == name).ToArray(); }
    /// <summary>
    /// First throws InvalidOperationException when no shown group item has that name.
    /// </summary>
    static Transform GroupItem(Transform home, string name) { return Shown(home.FindChild(List + "/Codes/Scrollbar/Handle"), "CodeGroupTmp(Clone)").First(t => Text(t.FindChild("Name")) == name); }
    /// <summary>
    /// Gives null for a name that no group has, as the removal check relies on.
    /// </summary>
    static CodeGroup Model(string name) { return CodeGroupSet.Self.FindByName(name); }
    /// <summary>
    /// One extra frame after the click lets the group panel fill before the test reads it.
    /// </summary>
    static void OpenGroup(Transform home, string name) { Click(GroupItem(home, name)); Engine.Frame(); }
    /// <summary>
    /// True only while the message box is active and its text equals the given text exactly.
    /// </summary>
    static bool BoxShows(Transform home, string text) { var box = home.FindChild("AllCodeModule/PopMessageBoxModal"); return box.gameObject.activeSelf && Text(box.FindChild("moveMain/txt_info")) == text; }

    [Fact]
    public void GroupListShowsCountsAndEditModeAddsRenamesAndRemovesAGroup()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene);
            // The bundle's number group holds 110 codes and its poker group 52.
            Assert.Equal("数量：110", Text(GroupItem(home, "数字编码").FindChild("Number")));
            Assert.Equal("数量：52", Text(GroupItem(home, "扑克编码").FindChild("Number")));
            // Button0 switches the list into edit mode, which its text then shows.
            Click(home.FindChild("Handle/[Head]/Menu/Button0"));
            Assert.Equal("编辑中", Text(home.FindChild("Handle/[Head]/Menu/Button0/Text")));
            // In edit mode Add makes a new item named 请编辑 that already shows its Remove button.
            Click(home.FindChild(List + "/Add/Add"));
            var item = GroupItem(home, "请编辑");
            Assert.True(item.FindChild("Remove").gameObject.activeSelf);
            Type(item.FindChild("Name/NameEdit"), "我的组");
            Assert.Equal("我的组", Text(item.FindChild("Name")));
            var group = Model("我的组");
            // A group made by the user is editable and of the Custom code type.
            Assert.Equal("1", group.Edit);
            Assert.Equal(CodeMaker.CodeType.Custom, group.codeType);
            Click(item.FindChild("Remove"));
            Assert.Null(Model("我的组"));
            // Removing hides or drops the item, so it is no longer among the shown ones.
            Assert.Empty(Shown(home.FindChild(List + "/Codes/Scrollbar/Handle"), "CodeGroupTmp(Clone)").Where(t => t == item));
        }
    }

    [Fact]
    public void CodeGridAddsRenamesAndRemovesCodesAndRefusesSystemGroups()
    {
        using (var scene = new Scene())
        {
            CustomSet(scene, new[] { "A:苹果" });
            var home = Open(scene);
            OpenGroup(home, "数字编码");
            var grid = home.FindChild(Group + "/CodeList/Handle");
            Assert.Equal("望远镜", Text(grid.FindChild("0/Lable0")));
            // A system group refuses Add with a message box and keeps its 110 codes.
            Click(home.FindChild(Group + "/Menu/Add"));
            Assert.True(BoxShows(home, "系统编码不能添加！"));
            Assert.Equal(110, Model("数字编码").Count);
            Click(home.FindChild(Group + "/Head/Close"));

            OpenGroup(home, "测试");
            Click(home.FindChild(Group + "/Menu/Add"));
            Engine.Frame();
            // The new code gets child "1" because code A already holds "0".
            var added = grid.FindChild("1");
            Assert.True(added.FindChild("Remove").gameObject.activeSelf);
            Type(added.FindChild("Name/NameEdit"), "B");
            // An empty label text adds no label, so code B keeps a single one.
            Type(added.FindChild("Lable1/LableEdit"), "");   // left empty: no empty label
            Assert.Single(Model("测试").Find("B").LableList);
            Type(added.FindChild("Lable0/LableEdit"), "香蕉");
            Type(added.FindChild("Lable1/LableEdit"), "菠萝");
            Assert.Equal(new[] { "B", "香蕉", "菠萝" }, new[] { "Name", "Lable0", "Lable1" }.Select(n => Text(added.FindChild(n))));
            var code = Model("测试").Find("B");
            Assert.Equal(new[] { "香蕉", "菠萝" }, code.LableList.Select(l => l.Name));
            // leaving a label field unchanged is no duplicate: the field keeps its label
            Type(added.FindChild("Lable0/LableEdit"), "香蕉");
            Type(added.FindChild("Lable1/LableEdit"), "菠萝");
            Assert.Equal(new[] { "香蕉", "菠萝" }, new[] { "Lable0", "Lable1" }.Select(n => added.FindChild(n + "/LableEdit").GetComponent<InputField>().text));
            // the list's count follows the codes added while the list is hidden
            Click(home.FindChild(Group + "/Head/Close"));
            // The list shows 2 for codes A and B although B was added while the list was closed.
            Assert.Equal("数量：2", Text(GroupItem(home, "测试").FindChild("Number")));

            OpenGroup(home, "测试");
            Assert.Equal("菠萝", Text(grid.FindChild("1/Lable1")));
            // The edit toggle is pressed directly, then a frame lets the grid show its Remove
            // buttons.
            home.FindChild(Group + "/Menu/Edit/Toggle").GetComponent<Toggle>().Press();
            Engine.Frame();
            // The code's Button is clicked before its Remove, in that order; afterwards only A is
            // left.
            Click(grid.FindChild("1/Button"));
            Click(grid.FindChild("1/Remove"));
            Assert.Equal(new[] { "A" }, Model("测试").Keys.Cast<string>());
        }
    }

    [Fact]
    public void CodeLabelsAreAddedEditedAndRemoved()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene);
            OpenGroup(home, "数字编码");
            Click(home.FindChild(Group + "/CodeList/Handle/0"));
            var ui = home.FindChild("AllCodeModule/UICode");
            // The back label names the opened code 00.
            Assert.Equal("< 00", Text(ui.FindChild("Head/Close/Back")));
            Click(ui.FindChild("Menu/Add/Add"));
            var labels = Shown(ui.FindChild("Lables/Scrollbar/Handle"), "LableTmp(Clone)");
            // Add puts a second label item next to the existing 望远镜.
            Assert.Equal(2, labels.Length);
            Type(labels[1].FindChild("Lable/LableEdit"), "千里眼");
            Type(labels[1].FindChild("Desc/DescEdit"), "看得远");
            // The typed label and description show on the item and reach the model, where the
            // label is found by its new name.
            Assert.Equal("千里眼 看得远", Text(labels[1].FindChild("Lable")) + " " + Text(labels[1].FindChild("Desc")));
            var code = Model("数字编码").Find("00");
            Assert.Equal("看得远", code.Find("千里眼").Desc);
            Click(labels[1].FindChild("Remove"));
            // After removal only the original label remains.
            Assert.Equal(new[] { "望远镜" }, code.Keys.Cast<string>());
            Click(ui.FindChild("Head/Close"));
            // Closing the code view returns to the still-open group panel.
            Assert.True(home.FindChild(Group).gameObject.activeSelf);
        }
    }

    /// <summary>Picks a time and the codes, answers each question right until time is over; returns the SX node.</summary>
    static Transform TrainSX(Transform home, string group, int answers)
    {
        OpenGroup(home, group);
        Click(home.FindChild(Group + "/Menu/Shuxi"));
        var sx = home.FindChild(SX);
        Click(sx.FindChild("Home/Start"));
        Click(sx.FindChild("Setting/TimeSetting/30"));
        // The code-setting page shows only in some cases, so its OK is clicked only when it is
        // active.
        if (sx.FindChild("Setting/CodeSetting").gameObject.activeSelf) Click(sx.FindChild("Setting/CodeSetting/CodeMaker/OK"));
        Engine.Run(0.2f);
        for (int i = 0; i < answers; i++)
        {
            // The six answer buttons are numbered 1 to 6 below Training/Answer.
            var btns = Enumerable.Range(1, 6).Select(n => sx.FindChild("Training/Answer/" + n + "/btn")).ToArray();
            Assert.All(btns, b => Assert.NotEqual("", Text(b.FindChild("Text")) + Text(b.FindChild("Name"))));
            // Single throws unless exactly one button's Answer carries result true, so this also
            // checks that each question has one right answer.
            Click(btns.Single(b => b.GetComponent<Training_SX.Answer>().result));
            Engine.Run(0.2f);
        }
        // Running 32 s passes the 30 s picked above, so the round ends and its score, times and
        // log are written.
        Engine.Run(32f);
        return sx;
    }

    [Fact]
    public void FamiliarityTrainingScoresAndPutsTheNewTimesInLabelsLinkAndLog()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene);
            var sx = TrainSX(home, "数字编码", 20);
            // The score before training is 10.00, the starting time each label has.
            Assert.StartsWith("    总成绩\n训练前:<color=red>10.00</color>", Text(sx.FindChild("Score/AllScore")));
            var group = Model("数字编码");
            // Only codes 0 to 9 are trained in this round; their label times fall between 0.01 and
            // 1, while code 10 keeps its starting 10.
            var trained = Enumerable.Range(0, 10).Select(i => group.Find(i.ToString()).Lable.Time).ToArray();
            Assert.All(trained, t => Assert.InRange(t, 0.01f, 1f));
            Assert.Equal(10f, group.Find("10").Lable.Time);
            Assert.Equal(10, group.LinkerSX.Count);
            // The log's single entry uses the 30 s time chosen in TrainSX.
            Assert.Equal(30f, group.LogSX.listItems.Single().usetime);

            Click(sx.FindChild("Head/Close"));
            Click(home.FindChild(Group + "/Menu/Shuxi"));
            Engine.Frame();
            var item = Shown(sx.FindChild("Home/Codes/Codes"), "tmp(Clone)").First();
            // Reopening the panel lists the link's first entry first.
            Assert.Equal(group.LinkerSX.listItems[0].name, Text(item.FindChild("Name")));
        }
    }

    [Fact]
    public void FamiliarityTrainingNeedsSixCodesAndOffersEachOfSixAsAChoice()
    {
        using (var scene = new Scene())
        {
            CustomSet(scene, new[] { "A:苹果", "B:香蕉", "C:樱桃", "D:枣", "E:茄子" });
            var home = Open(scene);
            OpenGroup(home, "测试");
            Click(home.FindChild(Group + "/Menu/Shuxi"));
            Click(home.FindChild(SX + "/Home/Start"));
            // With five codes Start shows the message box and never opens the setting page.
            Assert.True(BoxShows(home, "当前编码数量少于6个，不能进行训练！"));
            Assert.False(home.FindChild(SX + "/Setting").gameObject.activeSelf);
        }
        using (var scene = new Scene())
        {
            CustomSet(scene, new[] { "A:苹果", "B:香蕉", "C:樱桃", "D:枣", "E:茄子", "F:无花果" });
            var home = Open(scene);
            TrainSX(home, "测试", 8);
            // Six codes are enough: the round runs and writes one log entry.
            Assert.Equal(1, Model("测试").LogSX.Count);
        }
        // equal label times compare as equal: a group of 17 or more still sorts and trains
        using (var scene = new Scene())
        {
            CustomSet(scene, Enumerable.Range(0, 20).Select(i => "C" + i + ":物" + i).ToArray());
            var home = Open(scene);
            TrainSX(home, "测试", 3);
            Assert.Equal(1, Model("测试").LogSX.Count);
        }
    }

    [Fact]
    public void LinkTrainingScoresTheRecallAndTimesEachLink()
    {
        using (var scene = new Scene())
        {
            CustomSet(scene, new[] { "A:苹果", "B:香蕉", "C:樱桃", "D:枣", "E:茄子", "F:无花果" });
            var home = Open(scene);
            OpenGroup(home, "测试");
            Click(home.FindChild(Group + "/Menu/Xunlian"));
            var jy = home.FindChild(JY);
            // The title names the opened group.
            Assert.Equal("连接标签：测试", Text(jy.FindChild("Title/Title")));
            Click(jy.FindChild("Home/Start"));
            Engine.Frame();
            // The first six question items show six different codes.
            var question = Shown(jy.FindChild("Question/handle"), "tmp(Clone)").Take(6).Select(t => Text(t.FindChild("Code/Text"))).ToArray();
            Assert.Equal(6, question.Distinct().Count());
            Engine.Run(11f);   // memorising
            // This button ends the memorising and shows the answer page.
            Click(jy.FindChild("Question/Menu/Button"));
            Engine.Frame();
            // The six choices are captured once and reused in the later rounds below.
            var choices = Shown(jy.FindChild("Answer/handlebottom"), "tmp(Clone)").Take(6).ToArray();
            foreach (var code in question)
            {
                // Each question's code is picked in question order, with time between picks so
                // each link gets its own time.
                Click(choices.First(c => Text(c.FindChild("Answer")) == code));
                Engine.Run(0.3f);
            }
            Click(jy.FindChild("Answer/Menu/Over"));
            Assert.Equal("我的成绩", Text(jy.FindChild("Title/Title")));
            Assert.Contains("正确率 <color=green>100%</color>", Text(jy.FindChild("Score/AllScore")));
            var group = Model("测试");
            Assert.NotEmpty(group.LinkerLJ.listItems);
            Assert.All(group.LinkerLJ.listItems, l => Assert.InRange(l.time, 0.01f, 1f));
            // Every answer was right, yet the score lands between 90 and 100, not at a fixed
            // value.
            Assert.InRange(group.LogLJ.listItems.Single().score, 90f, 100f);

            // a round left half answered: the next round's answers start again at the first question
            foreach (int n in new[] { 3, 6 })
            {
                Click(jy.FindChild("Title/Button"));
                Click(home.FindChild(Group + "/Menu/Xunlian"));
                Click(jy.FindChild("Home/Start"));
                Engine.Frame();
                question = Shown(jy.FindChild("Question/handle"), "tmp(Clone)").Take(6).Select(t => Text(t.FindChild("Code/Text"))).ToArray();
                Click(jy.FindChild("Question/Menu/Button"));
                Engine.Frame();
                foreach (var code in question.Take(n)) Click(choices.First(c => Text(c.FindChild("Answer")) == code));
                Click(jy.FindChild("Answer/Menu/Over"));
            }
            Assert.Contains("正确率 <color=green>100%</color>", Text(jy.FindChild("Score/AllScore")));
        }
    }

    [Fact]
    public void StatisticsPanelOpensAndClosesAndHomePagesChartEachLogEntry()
    {
        using (var scene = new Scene())
        {
            // Two SX entries and three LJ entries; e.g. lastday 1208 is expected to show as 12-8
            // and usetime 3700 as 01:01.
            CustomSet(scene, new[] { "A:苹果" }, new[] { "30:80:1208", "3700:90:1209" }, new[] { "130:50:1201", "60:60:1202", "10:70:1203" });
            var home = Open(scene);
            OpenGroup(home, "测试");
            Click(home.FindChild(Group + "/Menu/Tongji"));
            var stats = home.FindChild(Group + "/Choises/MainStatistics");
            Assert.True(stats.gameObject.activeSelf);
            Click(stats.FindChild("Head/Close"));
            Assert.False(stats.gameObject.activeSelf);

            Click(home.FindChild(Group + "/Menu/Shuxi"));
            Engine.Frame();
            var chart = home.FindChild(SX + "/Home/Log/Chart/Chart");
            var bars = Shown(chart.FindChild("BarGraph/Bars"), "BarTmp(Clone)");
            Assert.Equal(new[] { "00:01 12-8", "01:01 12-9" }, bars.Select(b => Text(b.FindChild("Title")) + " " + Text(b.FindChild("Name"))));
            // One chart point per SX log entry.
            Assert.Equal(2, Shown(chart.FindChild("LineChart/Points"), "PointTmp(Clone)").Length);
            Click(home.FindChild(SX + "/Head/Close"));

            Click(home.FindChild(Group + "/Menu/Xunlian"));
            Engine.Frame();
            chart = home.FindChild(JY + "/Home/Log/Chart/Chart");
            Assert.Equal(new[] { "00:02 12-1", "00:01 12-2", "00:01 12-3" },
                Shown(chart.FindChild("BarGraph/Bars"), "BarTmp(Clone)").Select(b => Text(b.FindChild("Title")) + " " + Text(b.FindChild("Name"))));
            Assert.Equal(3, Shown(chart.FindChild("LineChart/Points"), "PointTmp(Clone)").Length);
            // Three points are joined by two lines, one between each neighbouring pair.
            Assert.Equal(2, Shown(chart.FindChild("LineChart/Lines"), "LineTmp(Clone)").Length);
        }
    }

    [Fact]
    public void AutoSaveWritesChangedSetsWithinSecondsAndTheyLoadBack()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene);
            TrainSX(home, "数字编码", 5);
            // Six seconds give CodeAutoSave time to write the changed set.
            Engine.Run(6f);
            var file = Path.Combine(scene.DataPath, "CodeGroupSet_Number.xml.bytes");
            Assert.Contains("<LogSX>", File.ReadAllText(file));
            // The poker group was not changed, so its file is never written.
            Assert.False(File.Exists(Path.Combine(scene.DataPath, "CodeGroupSet_Poker.xml.bytes")));
            var time = Model("数字编码").Find("0").Lable.Time;

            // Destroying the home node and opening again reloads the sets from the saved files.
            GameObject.DestroyImmediate(home.gameObject);
            home = Open(scene);
            var group = Model("数字编码");
            // The reloaded time matches to three decimal places, together with the link's 10
            // entries and one log entry.
            Assert.Equal(time, group.Find("0").Lable.Time, 3);
            Assert.Equal(10, group.LinkerSX.Count);
            Assert.Equal(1, group.LogSX.Count);
        }
        // a comma-decimal locale reads the files' '.' decimals as they are
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (var scene = new Scene())
            {
                CustomSet(scene, new[] { "A:苹果" }, new[] { "30.5:80.5:1208" });
                Open(scene);
                // The score 80.5 from the file is read with '.' as the decimal point despite the
                // German culture.
                Assert.Equal(80.5f, Model("测试").LogSX.listItems.Single().score);
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
