/*
 * Plays the four memory games of the Games section as the player does, through the home page, the
 * game page and the result page. Open resets the statics unless told otherwise, adds GamesHome to
 * the inactive Games node, sets curModuleName and then activates the node, so the chosen game's
 * home page shows. Tests pick tiles by the colours and texts shown, advance time with Engine.Run
 * and Engine.Frame, and check the score and the best score kept in GamesSets. The best score test
 * saves through CodeAutoSave in one scene and loads the written file into a second scene opened
 * without a reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GlobalUtility;
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using Xunit;

/// <summary>The four memory games (issue 9): GamesHome opened for AppMain.curModuleName, as AppMain joins it
/// (the section hidden until its icon opens it), with GamesOver and the best scores of GamesSets.</summary>
public class GamesTests : SceneTests
{
    /// <summary>
    /// Used both to clear this file's loaded mark and to write the saved sets into DataPath.
    /// </summary>
    static readonly string SetsName = "GamesSets.xml.bytes";

    /// <summary>Forgets the statics that outlive a scene: the best scores, the loaded-set mark, the logos, the singletons.</summary>
    static void ResetStatics()
    {
        GamesSets.dicLables.Clear();
        GamesSets.IsDirty = GamesSets.IsLocked = false;
        GamesSets.IsReady = true;
        GamesSets.xmlBytesCache = null;
        // Only this file's mark is removed, so GamesSets.Load reads it again.
        GUConfig.hasLoadSet.Remove(SetsName);
        GamesHome.dicLogos.Clear();
        // Each type's private static _This is nulled by reflection, so no singleton from an
        // earlier scene is left.
        foreach (var t in new[] { typeof(GamesHome), typeof(GamesOver), typeof(NewFoundGame), typeof(BoxMemoryGame),
                                  typeof(MagicWallGame), typeof(StroopTestGame), typeof(CodeAutoSave) })
            t.GetField("_This", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        AppMain.mainPanel = null;
    }

    /// <summary>The section as AppMain sets it up, opened by the icon of the game; returns the Games node.</summary>
    static Transform Open(Scene scene, string module, bool reset = true)
    {
        // reset false keeps the sets that GamesSets.Load read just before Open.
        if (reset) ResetStatics();
        AppMain.mainPanel = scene.Canvas.transform.FindChild("MainPanel").gameObject;
        var node = scene.Canvas.transform.FindChild("Games");
        // Kept inactive until curModuleName is set, so GamesHome wakes for the right game.
        node.gameObject.SetActive(false);
        node.gameObject.AddComponent<GamesHome>();
        AppMain.curModuleName = module;
        AppMain.SetMainPanelActive(false);
        node.gameObject.SetActive(true);
        Engine.Frame();
        return node;
    }

    /// <summary>
    /// activeInHierarchy counts a node as hidden when any parent is hidden.
    /// </summary>
    static bool Shown(Transform t) { return t.gameObject.activeInHierarchy; }
    /// <summary>
    /// Only active children count as tiles on the board.
    /// </summary>
    static Transform[] Tiles(Transform handle) { return handle.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray(); }

    /// <summary>Asserts the result page: the score of this game and the best.</summary>
    static void AssertOver(Transform games, int score, int best)
    {
        Assert.True(Shown(games.FindChild("Over")));
        Assert.Equal("当前成绩：" + score, Text(games.FindChild("Over/result")));
        Assert.Equal("历史最佳成绩：" + best, Text(games.FindChild("Over/History")));
    }

    /// <summary>NewFound: taps the tile whose symbol was not there before (seen collects the symbols).</summary>
    static void TapNew(Transform game, HashSet<string> seen)
    {
        // seen.Add returns false for symbols already tapped and true for the first new one, where
        // First stops, so seen gains exactly the tapped symbol.
        Click(Tiles(game.FindChild("handle")).First(t => seen.Add(Text(t.FindChild("Text")))));
        // 0.6 s lets the next round lay out one more tile.
        Engine.Run(0.6f);
    }

    [Fact]
    public void NewFound_HomeStartRightTapsScore_WrongTapEndsOnResultPage_AgainStartsAtZero()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.NewFound");
            Assert.Equal("新发现", Text(games.FindChild("[Head]/Name")));
            Assert.Equal("历史最佳成绩：0", Text(games.FindChild("Home/History")));
            Assert.Contains("新出现", Text(games.FindChild("Home/Rule")));
            Click(games.FindChild("Home/Start"));
            var game = games.FindChild("Games/Game.NewFound");
            Assert.False(Shown(games.FindChild("Home")));
            var seen = new HashSet<string>();
            for (int i = 1; i <= 3; i++)
            {
                // In round i, the board shows i tiles.
                Assert.Equal(i, Tiles(game.FindChild("handle")).Length);    // one more symbol each round
                TapNew(game, seen);
            }
            Assert.Equal("当前分数：3", Text(game.FindChild("Score")));
            // Tapping a symbol already seen is the wrong tap.
            Click(Tiles(game.FindChild("handle")).First(t => seen.Contains(Text(t.FindChild("Text")))));
            Engine.Run(0.8f);
            Assert.True(Shown(game));                                       // the wrong tile is shown for 1 s
            // 0.8 + 0.4 s passes the 1 s the wrong tile is shown.
            Engine.Run(0.4f);
            Assert.False(Shown(game));
            AssertOver(games, 3, 3);

            Click(games.FindChild("Over/again"));
            Assert.False(Shown(games.FindChild("Over")));
            Assert.Equal("当前分数：0", Text(game.FindChild("Score")));
            // A new game starts again with one tile.
            Assert.Single(Tiles(game.FindChild("handle")));
        }
    }

    [Fact]
    public void NewFound_FindingAllTwentySymbolsEndsTheGame()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.NewFound");
            Click(games.FindChild("Home/Start"));
            var game = games.FindChild("Games/Game.NewFound");
            var seen = new HashSet<string>();
            // Twenty rounds each add a new symbol until none are left.
            for (int i = 0; i < 20; i++) TapNew(game, seen);
            Assert.Equal(20, seen.Count);
            AssertOver(games, 20, 20);
        }
    }

    [Fact]
    public void BoxMemory_BlueTilesScoreOnceAfterTheyTurn_BoardGrows_WrongTapEnds()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.BoxMemory");
            Assert.Equal("记忆蓝色方格的位置", Text(games.FindChild("Home/Rule")));
            Click(games.FindChild("Home/Start"));
            var game = games.FindChild("Games/Game.BoxMemory");
            var tiles = Tiles(game.FindChild("handle"));
            // The blue tiles are read while they are still shown.
            var blue = tiles.Where(t => t.GetComponent<Image>().color == Color.blue).ToArray();
            Assert.Equal(9, tiles.Length);
            Assert.Equal(3, blue.Length);
            Click(blue[0]);                                                 // still showing them: not taken
            Assert.Equal("当前分数：0", Text(game.FindChild("Score")));
            // At 1.3 s the tiles are turning, with the y angle between 30 and 150 degrees.
            Engine.Run(1.3f);
            Assert.InRange(blue[1].localEulerAngles.y, 30f, 150f);         // turning after a second
            Engine.Run(0.5f);
            Assert.DoesNotContain(tiles, t => t.GetComponent<Image>().color == Color.blue);   // turned over
            Assert.Equal(Quaternion.identity, blue[1].rotation);
            Click(blue[0]);
            Click(blue[0]);                                                 // the same tile twice counts once
            Click(blue[1]);
            Click(blue[2]);
            Assert.Equal("当前分数：3", Text(game.FindChild("Score")));
            Engine.Run(0.6f);
            // After the third right tap and 0.6 s, the board grows from 9 to 12 tiles and from 3
            // to 4 blue ones.
            tiles = Tiles(game.FindChild("handle"));
            Assert.Equal(12, tiles.Length);
            Assert.Equal(4, tiles.Count(t => t.GetComponent<Image>().color == Color.blue));
            // The wrong tile is picked while the blue ones are still visible. The 1.6 s wait lets
            // them turn over before the tap.
            var wrong = tiles.First(t => t.GetComponent<Image>().color != Color.blue);
            Engine.Run(1.6f);
            Click(wrong);
            // The ending takes about 1 s, and the score stays at 3.
            Engine.Run(1.1f);
            AssertOver(games, 3, 3);
        }
    }

    /// <summary>MagicWall: the index where the top and the bottom wall differ.</summary>
    static int Differing(Transform game)
    {
        var top = game.FindChild("Right/handleTop").Cast<Transform>().Select(t => t.GetComponent<Image>().color).ToArray();
        var bottom = game.FindChild("Right/handleBottom").Cast<Transform>().Select(t => t.GetComponent<Image>().color).ToArray();
        // Indices where the two walls' colours differ.
        var diff = Enumerable.Range(0, top.Length).Where(i => top[i] != bottom[i]).ToArray();
        Assert.Single(diff);
        return diff[0];
    }

    [Fact]
    public void MagicWall_DifferentTileScores_ThirdWrongTapEnds_AgainRestoresLivesAndTimeRunsOut()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.MagicWall");
            Click(games.FindChild("Home/Start"));
            var game = games.FindChild("Games/Game.MagicWall");
            var bottom = game.FindChild("Right/handleBottom");
            Assert.Equal(36, bottom.childCount);
            for (int i = 0; i < 2; i++) Click(bottom.GetChild(Differing(game)));
            Assert.Equal("分数\n2", Text(game.FindChild("Left/Panel3/Score")));
            // The next index modulo 36 is never the differing one. For example, 35 gives 0.
            int wrong = (Differing(game) + 1) % 36;
            Click(bottom.GetChild(wrong));
            Click(bottom.GetChild(wrong));
            // Two wrong taps leave one of three lives, and the third wrong tap ends the game.
            Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => Shown(game.FindChild("Left/Panel2/HP" + i))));
            Assert.True(Shown(game));
            Click(bottom.GetChild(wrong));
            AssertOver(games, 2, 2);

            Click(games.FindChild("Over/again"));
            Assert.Equal("分数\n0", Text(game.FindChild("Left/Panel3/Score")));
            Assert.All(Enumerable.Range(0, 3), i => Assert.True(Shown(game.FindChild("Left/Panel2/HP" + i))));
            // 19.5 s in, the board is still running.
            Engine.Frame(19.5f);                                            // long frames keep the test quick
            Assert.True(Shown(game));
            Engine.Frame(0.6f);                                             // 20 s for a board at score 0
            AssertOver(games, 0, 2);
        }
    }

    /// <summary>StroopTest: the tile whose colour is the colour of the word.</summary>
    static Transform Colour(Transform game, bool right)
    {
        var word = game.FindChild("Word").GetComponent<Text>();
        var tiles = Tiles(game.FindChild("handle"));
        // Checks that the tile whose text is the word has a different colour from the word.
        Assert.NotEqual(word.color, tiles.First(t => Text(t.FindChild("Text")) == word.text).GetComponent<Image>().color);
        // right picks the tile with the word's colour. Otherwise the first tile of any other
        // colour is picked.
        return tiles.First(t => (t.GetComponent<Image>().color == word.color) == right);
    }

    [Fact]
    public void StroopTest_TheWordsColourScores_WrongColourEnds_AgainThenThirtySecondsEnd()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.StroopTest");
            Click(games.FindChild("Home/Start"));
            var game = games.FindChild("Games/Game.StroopTest");
            for (int i = 0; i < 5; i++) Click(Colour(game, true));
            Assert.Equal("当前分数：5", Text(game.FindChild("Score")));
            Click(Colour(game, false));
            // This tap falls while the wrong tile is shown and is not counted, so the result stays
            // 5.
            Click(Colour(game, true));                                      // taps wait while the wrong one is shown
            Engine.Run(1.1f);
            AssertOver(games, 5, 5);

            Click(games.FindChild("Over/again"));
            Assert.Equal("当前分数：0", Text(game.FindChild("Score")));
            Assert.Equal("剩余时间：30", Text(game.FindChild("Time")));
            // With 0.5 s left, the time still reads 1.
            Engine.Frame(29.5f);
            Assert.Equal("剩余时间：1", Text(game.FindChild("Time")));
            // Passing 30 s ends the game at 0, while the best stays 5.
            Engine.Frame(0.6f);
            AssertOver(games, 0, 5);
        }
    }

    [Fact]
    public void CloseAndEscape_GoBackToTheHomePageWithTheBest_EscapeOnHomeShowsTheMainPanel()
    {
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.StroopTest");
            var game = games.FindChild("Games/Game.StroopTest");
            Click(games.FindChild("Home/Start"));
            // The game's own close button returns to the home page without a result page.
            Click(game.FindChild("Head/Close"));                            // the game's close button
            Assert.False(Shown(game));
            Assert.True(Shown(games.FindChild("Home")));

            Click(games.FindChild("Home/Start"));
            Click(Colour(game, true));
            Click(Colour(game, false));
            Engine.Run(1.1f);
            Click(games.FindChild("Over/Close"));                           // the result page's close button
            // The home page shows the best kept from the last game.
            Assert.Equal("历史最佳成绩：1", Text(games.FindChild("Home/History")));

            Click(games.FindChild("Home/Start"));
            for (int i = 0; i < 2; i++) Click(Colour(game, true));
            Click(Colour(game, false));
            Engine.Run(1.1f);
            // Escape on the result page returns home, and the best is updated to 2.
            Input.PressKey(KeyCode.Escape);                                 // Escape from the result page
            Engine.Frame();
            Assert.False(Shown(games.FindChild("Over")));
            Assert.Equal("历史最佳成绩：2", Text(games.FindChild("Home/History")));

            Click(games.FindChild("Home/Start"));
            Input.PressKey(KeyCode.Escape);                                 // Escape from a game
            Engine.Frame();
            Assert.False(Shown(game));
            Assert.True(Shown(games.FindChild("Home")));

            // Escape on the home page hides the section and shows the main panel.
            Input.PressKey(KeyCode.Escape);                                 // Escape from the home page
            Engine.Frame();
            Assert.False(games.gameObject.activeSelf);
            Assert.True(AppMain.mainPanel.activeSelf);
        }
    }

    [Fact]
    public void BestScore_KeepsTheMax_IsSavedByAutoSave_AndShownAfterARestart()
    {
        string saved;
        using (var scene = new Scene())
        {
            var games = Open(scene, "Game.StroopTest");
            scene.Canvas.AddComponent<CodeAutoSave>();
            var game = games.FindChild("Games/Game.StroopTest");
            Click(games.FindChild("Home/Start"));
            for (int i = 0; i < 3; i++) Click(Colour(game, true));
            Click(Colour(game, false));
            Engine.Run(1.1f);
            AssertOver(games, 3, 3);
            Click(games.FindChild("Over/again"));
            Click(Colour(game, true));
            Click(Colour(game, false));
            Engine.Run(1.1f);
            // A lower score leaves the best at 3.
            AssertOver(games, 1, 3);                                        // a lower score leaves the best
            // No file exists before the autosave interval.
            Assert.False(File.Exists(AppConfig.GamesSetsPath));
            Engine.Run(5f);                                                 // CodeAutoSave saves every 5 seconds
            Assert.True(File.Exists(AppConfig.GamesSetsPath));
            // Saving clears the dirty mark.
            Assert.False(GamesSets.IsDirty);
            saved = File.ReadAllText(AppConfig.GamesSetsPath);
        }
        using (var scene = new Scene())
        {
            ResetStatics();
            // Written into DataPath under the name GamesSets loads from.
            File.WriteAllText(Path.Combine(scene.DataPath, SetsName), saved);   // read from persistentDataPath as AppMain does
            GamesSets.Load();
            // reset false keeps the sets just loaded.
            var games = Open(scene, "Game.StroopTest", false);
            Assert.Equal("历史最佳成绩：3", Text(games.FindChild("Home/History")));
            // A game with no saved record reads a score of 0.
            Assert.Equal(0, GamesSets.GetData("Game.NewFound").score);
        }
    }
}
