/*
 * Drives each memory drill of the course map through a live scene: a step of the map is clicked,
 * the drill's node under Moudles goes through its memorise and answer phases by clicks on the
 * shown buttons, and the result text, the current module's record and the step's value in
 * IntellModuleSets are checked. Each test opens a fresh Scene through CourseMapTests.Open, so
 * records and step values start only from the finished guids given. The shared run helpers take a
 * count of right answers, and Engine.Run between phases sets the memory and answer times the
 * result shows. Pass rules are checked from both sides: one count finishes a step, and one just
 * below leaves it at 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using Xunit;

/// <summary>The drills of the course map (issue 7, part B): PokerMemory, PIMemory, PhoneNumber, ClassicsMemory,
/// PositionMemory, each opened from its step of IntellModuleHome (isNeedLoadConfigs, the bundle, main.prefab's lines).</summary>
public class CourseDrillTests : SceneTests
{
    /// <summary>The course map of a guid as the Player opens it, with the steps given finished.</summary>
    static Transform Open(Scene scene, string map, params string[] finished) { return CourseMapTests.Open(scene, map, finished); }


    /// <summary>Opens step n of the first line of the map; returns the drill's node.</summary>
    static Transform Enter(Transform home, int n, string drill)
    {
        // Handle's child 0 is the first line of steps. A closed step does not open its drill, so
        // the node returned below may still be inactive, as the test of locked steps relies on.
        Click(home.FindChild("Home/Handle").GetChild(0).FindChild("body/Item" + n));
        // The drill's node is looked up whether or not the click opened it.
        return home.FindChild("Moudles/" + drill);
    }

    /// <summary>
    /// Share of the map's finished steps. For example, the PI map with only PI.Video finished reads
    /// 50%.
    /// </summary>
    static string Progress(Transform home) { return Text(home.FindChild("Home/Handle/[Head]/Progress/Image/Text")); }

    /// <summary>Picks, among the shown choices (node/ITem0..3 with a text child), the right one, or a wrong one.</summary>
    static void Choose(Transform choices, string prefix, string textChild, string right, bool correct)
    {
        // Only the choices with suffixes 0 to 3 are tried. With correct false, the first choice
        // whose text differs from right is clicked, so a wrong answer is always the first
        // non-matching one.
        for (int k = 0; k < 4; k++)
        {
            var c = choices.FindChild(prefix + k);
            // Comparing the match with correct makes one test serve both cases: true == true
            // clicks the match, and false == false clicks a non-match.
            if ((Text(c.FindChild(textChild)) == right) == correct) { Click(c); return; }
        }
        // Reached when none of the four shown choices fits, for example when the right text is not
        // among them.
        Assert.Fail("no choice for " + right);
    }

    /// <summary>A poker run: memorise a shuffled deck, answer the first `right` cards, the others left empty.</summary>
    static Transform Poker(Transform home, int right, bool timed = false)
    {
        var pm = Enter(home, 2, "PokerMemory");
        // A 2.5 s wait in the memory phase shows as 00:02 in the result.
        Engine.Run(timed ? 2.5f : 0);
        // randPokers is private, so it is read by reflection. Its element 0 is the deck shuffled
        // for this run, and the answers follow its order.
        var deck = ((List<string>[])typeof(UIPMMemoryContent).GetField("randPokers", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(pm.FindChild("MemoryContent").GetComponent<UIPMMemoryContent>()))[0];
        Click(pm.FindChild("MemoryContent/Menu/OK"));
        foreach (var card in deck.Take(right))
        {
            // A card's first character names its suit toggle and the rest names its number button,
            // so the suit is selected before the number.
            var kind = pm.FindChild("AnswerContent/SelectKind/Kinds/" + card.Substring(0, 1)).GetComponent<Toggle>();
            // Pressed only when off, so consecutive cards of one suit keep it selected.
            if (!kind.isOn) kind.Press();
            pm.FindChild("AnswerContent/SelectKind/Number/" + card.Substring(1)).GetComponent<Button>().Press();
        }
        // A 3.5 s wait shows as an answer time of 00:03.
        Engine.Run(timed ? 3.5f : 0);
        // Cards after the first right are left unanswered. With 26 answered, the result reads
        // 50.00%, so the deck holds 52 cards.
        Click(pm.FindChild("AnswerContent/Menu/OK"));
        return pm;
    }

    /// <summary>
    /// Each character of digits is clicked as a digit button, in order. The seconds waited before
    /// OK are the answer time: 3.5 shows as 00:03, and 1.5 shows as 00:01.
    /// </summary>
    static Transform PI(Transform home, string digits, float seconds)
    {
        var pi = Enter(home, 1, "PIMemory");
        foreach (var d in digits) Click(pi.FindChild("AnswerContent/Selections/" + d));
        Engine.Run(seconds);
        Click(pi.FindChild("AnswerContent/Menu/OK"));
        return pi;
    }

    static Transform Phone(Transform home, int right, bool timed = false)
    {
        var pn = Enter(home, 1, "PhoneNumber");
        Engine.Run(timed ? 2.5f : 0);
        // Read from the PhoneNumberMain singleton while the memory page is up, and turned into
        // strings so they compare with the choice texts.
        var numbers = PhoneNumberMain.Self.memContent.Select(n => n.ToString()).ToArray();
        Click(pn.FindChild("Memory/Menu/OK"));
        // Numbers are answered in memorised order: the first `right` ones are answered right and
        // the rest wrong.
        for (int i = 0; i < numbers.Length; i++) Choose(pn.FindChild("Answer/handlebottom"), "tmp", "Text", numbers[i], i < right);
        Engine.Run(timed ? 3.5f : 0);
        Click(pn.FindChild("Answer/Menu/OK"));
        return pn;
    }

    static Transform Classics(Transform home, int right)
    {
        var cm = Enter(home, 1, "ClassicsMemory");
        // The lines to answer come from the config of "TS.Mem" and are answered in its order.
        var content = ((IMCfgClassicsMemory)IntellModuleConfig.GetCfg("TS.Mem")).content;
        for (int i = 0; i < content.Length; i++) Choose(cm.FindChild("Answer/ansHandle"), "ITem", "Name", content[i], i < right);
        Click(cm.FindChild("Answer/Menu/OK"));
        return cm;
    }

    [Fact]
    public void PokerMemoryAnswersWithTheSuitTogglesAndFinishesItsStepAtTheNeededCount()
    {
        using (var scene = new Scene())
        {
            // PM.Video and PM.Know are given finished, so step 2 is open. With only PM.Video
            // finished, the same click opens nothing.
            var home = Open(scene, "IM.PokerMemory", "PM.Video", "PM.Know");
            // 26 right of a 52-card deck, with waits of 2.5 s and 3.5 s.
            var pm = Poker(home, 26, true);
            var result = Text(pm.FindChild("Performance/Result/Text"));
            Assert.Contains("成绩统计(1副牌)", result);
            Assert.Contains("记忆时间：<color=green>00:02</color>", result);
            Assert.Contains("回答时间：<color=green>00:03</color>", result);
            Assert.Contains("正确率：<color=green>50.00%</color>", result);
            var record = IntellModuleHome.GetCurModule().Get("1");
            // The record holds the right count, the memory and answer seconds, and the number of
            // tries.
            Assert.Equal(new[] { 26, 2, 3, 1 }, new[] { record.right, record.mtime, record.atime, record.times });
            // 26 right meets the pass rule, while 25 leaves the step at 0.
            Assert.Equal(1f, IntellModuleSets.Get("PM.Mem"));
            Escape();
            Assert.False(pm.gameObject.activeSelf);
            Assert.True(home.FindChild("Home/Handle").gameObject.activeSelf);
            // Every step of the poker map is now finished.
            Assert.Equal("100%", Progress(home));
        }
    }

    [Fact]
    public void PIMemoryFinishesItsStepAtTheNeededCountAndComparesTheNextTryWithTheLast()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PIMemory", "PI.Video");
            // "3141592600" has the first 8 of its 10 digits right, which gives 80.00%, answered in
            // 3.5 s.
            var pi = PI(home, "3141592600", 3.5f);
            Assert.Contains("正确率：80.00%", Text(pi.FindChild("Performance/Result/Text")));
            Assert.Equal(1f, IntellModuleSets.Get("PI.Mem"));
            Escape();
            Assert.Equal("100%", Progress(home));
            // A second try on the same drill, compared with the first.
            PI(home, "3141592653", 1.5f);
            var result = Text(pi.FindChild("Performance/Result/Text"));
            Assert.Contains("数量：前10位", result);
            // 100.00 minus the last 80.00 gives +20.00%, and 1 s against 3 s gives -00:02.
            Assert.Contains("正确率：100.00%</color> <color=blue>+20.00%</color>", result);
            Assert.Contains("耗时：00:01 </color><color=blue>-00:02</color>", result);
            var record = IntellModuleHome.GetCurModule().Get("10");
            // alltime 4 is the 3 s and 1 s of both tries added, and times counts the 2 tries.
            Assert.Equal(new[] { 10, 1, 4, 2 }, new[] { record.right, record.atime, record.alltime, record.times });
        }
    }

    [Fact]
    public void PhoneNumberMemorisesAnswersAndFinishesItsStepThenCloseReturnsToTheMap()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PhoneNumber", "PN.Video");
            // Five numbers, all answered right, with a memory wait of 2.5 s.
            var pn = Phone(home, 5, true);
            var result = Text(pn.FindChild("Performance/Result/Text"));
            Assert.Contains("记忆数量：5", result);
            Assert.Contains("记忆时间：<color=green>00:02</color>", result);
            Assert.Contains("正确率：<color=green>100.00%</color>", result);
            Assert.Equal(5, IntellModuleHome.GetCurModule().Get("5").right);
            Assert.Equal(1f, IntellModuleSets.Get("PN.Mem"));
            // The close button leaves the drill just as Escape does.
            Click(pn.FindChild("Head/Close"));
            Assert.False(pn.gameObject.activeSelf);
            Assert.Equal("100%", Progress(home));
        }
    }

    [Fact]
    public void ClassicsMemoryFinishesItsStepWhenEveryLineIsRight()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.TSixStgs", "TS.Video");
            // All six lines are right. Five, as tried further down, leave the step unfinished.
            var cm = Classics(home, 6);
            Assert.Contains("正确：6", Text(cm.FindChild("Performance/Result/Text")));
            Assert.Equal(6, IntellModuleHome.GetCurModule().Get("TS.Mem").right);
            Assert.Equal(1f, IntellModuleSets.Get("TS.Mem"));
        }
    }

    [Fact]
    public void PositionMemoryCountsTheRightPlacesAndThingsAndKeepsTheRecord()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PositionPlace", "PP.Video");
            var pp = Enter(home, 1, "PositionMemory");
            // The position drill's content is grouped, and maxOneCount things are answered from
            // each group.
            var cfg = (IMCfgPositionMemory)IntellModuleConfig.GetCfg("PP.Mem");
            for (int d = 0; d < cfg.content.Length; d++)
                for (int t = 0; t < cfg.maxOneCount; t++)
                    Choose(pp.FindChild("Answer/ansHandle"), "ITem", "Name", cfg.content[d][t], d > 0);
            // A 2.5 s answer wait shows as 00:02.
            Engine.Run(2.5f);
            Click(pp.FindChild("Answer/Menu/OK"));
            Assert.Equal("成绩统计\n\n<color=green>正确：8</color>\n<color=green>耗时：00:02 </color>", Text(pp.FindChild("Performance/Result/Text")));
            var record = IntellModuleHome.GetCurModule().Get("PP.Mem");
            Assert.Equal(new[] { 8, 2, 1 }, new[] { record.right, record.atime, record.times });
            // Not every place and thing was right, so the step stays at 0.
            Assert.Equal(0f, IntellModuleSets.Get("PP.Mem"));
            // every place and thing right finishes the step
            Escape();
            // The drill is entered again from the map with the same config.
            pp = Enter(home, 1, "PositionMemory");
            for (int d = 0; d < cfg.content.Length; d++)
                for (int t = 0; t < cfg.maxOneCount; t++)
                    Choose(pp.FindChild("Answer/ansHandle"), "ITem", "Name", cfg.content[d][t], true);
            Click(pp.FindChild("Answer/Menu/OK"));
            Assert.Equal(1f, IntellModuleSets.Get("PP.Mem"));
        }
    }

    [Fact]
    public void StepsBelowTheirPassRuleStayUnfinished()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PIMemory", "PI.Video");
            // "3141592000" has 7 of 10 right (70%), which is below the rule, so only PI.Video
            // counts and progress stays at 50%.
            PI(home, "3141592000", 0);
            Assert.Equal(0f, IntellModuleSets.Get("PI.Mem"));
            Escape();
            Assert.Equal("50%", Progress(home));
        }
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PokerMemory", "PM.Video", "PM.Know");
            // 25 of 52 cards is one below the 26 that finished the step.
            Poker(home, 25);
            Assert.Equal(0f, IntellModuleSets.Get("PM.Mem"));
        }
        using (var scene = new Scene())
        {
            // 3 of the 5 numbers right.
            Phone(Open(scene, "IM.PhoneNumber", "PN.Video"), 3);
            Assert.Equal(0f, IntellModuleSets.Get("PN.Mem"));
        }
        using (var scene = new Scene())
        {
            Classics(Open(scene, "IM.TSixStgs", "TS.Video"), 5);
            Assert.Equal(0f, IntellModuleSets.Get("TS.Mem"));
        }
    }

    [Fact]
    public void ADrillStepStaysClosedUntilTheStepBeforeIsFinished()
    {
        using (var scene = new Scene())
        {
            // Only PM.Video is finished, while step 2 waits for PM.Know.
            var home = Open(scene, "IM.PokerMemory", "PM.Video");
            var pm = Enter(home, 2, "PokerMemory");
            // The click leaves the drill hidden and the map shown.
            Assert.False(pm.gameObject.activeSelf);
            Assert.True(home.FindChild("Home/Handle").gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheSavedRecordOfTheMapIsTheLastTryAfterARestart()
    {
        using (var scene = new Scene())
        {
            var home = Open(scene, "IM.PhoneNumber", "PN.Video");
            // 4 of 5 right gives 80%.
            Phone(home, 4);
            // The record is saved, then the module cache is cleared and loaded again, so the next
            // comparison uses the record read back from storage.
            IntellModuleHome.GetCurModule().Save();
            IntellModuleSetsEx.dicSetModules.Clear();
            IntellModuleSetsEx.Load();
            Escape();
            var pn = Phone(home, 5);
            // 100.00% against the saved 80.00% shows 20.00%.
            Assert.Contains("正确率：<color=green>100.00%</color><color=green> 20.00%</color>", Text(pn.FindChild("Performance/Result/Text")));
        }
    }
}
