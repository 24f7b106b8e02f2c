/*
 * Checks one UI component at a time on nodes taken by path from the scene's canvas. Time is driven
 * with Engine.Frame and Engine.Run, and input with EventSystem drags and clicks and Button.Press.
 * Each test opens its own Scene with a using declaration, so the engine is reset and the temporary
 * data folder deleted when it ends. Expected numbers are worked from a 720 by 1280 screen and a
 * frame of a thirtieth of a second, as the first MoveEffect step of 1440 / 30 shows. The message
 * box tests that create boxes call LoadBundle first.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The components that scenes hold (or that their callers start): effects, message boxes, lists, web and texture views.</summary>
public class SceneComponentTests
{
    /// <summary>
    /// Returns the canvas descendant at the path as a RectTransform; the cast throws when the node
    /// has a plain Transform.
    /// </summary>
    static RectTransform Node(Scene scene, string path) { return (RectTransform)scene.Canvas.transform.FindChild(path); }

    /// <summary>
    /// Anchors both corners at the parent's top left, so sizeDelta becomes the node's absolute
    /// width and height; returns the same transform so calls can be chained.
    /// </summary>
    static RectTransform Sized(RectTransform rt, float w, float h) { rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f); rt.sizeDelta = new Vector2(w, h); return rt; }

    [Fact]
    public void MoveEffectSlidesInFromTheRightAndLeavesTheWayTheMessageSays()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Panel");
        // With the pivot at zero, the test reads anchoredPosition rather than the world position.
        rt.pivot = Vector2.zero;                                        // its world y is not its anchored y
        var move = rt.gameObject.AddComponent<MoveEffect>();
        Engine.Frame();
        // At 1440 per second a 1/30 s frame covers 48, so after the first frame the panel is at
        // 672 of its 720 start.
        Assert.Equal(720f - 1440f / 30f, rt.anchoredPosition.x, 1);   // Screen.width in 0.5 s
        Engine.Run(1f);
        Assert.Equal(0f, rt.anchoredPosition.x);
        // The message is a string array holding the OnLeave command and the direction's enum value
        // as text; moving right ends one screen width to the right.
        move.OnReceiveMessage(new[] { "OnLeave", ((int)MoveEffect.eMoveDir.move_right).ToString() });
        Engine.Run(1f);
        Assert.Equal(new Vector2(720f, 0f), rt.anchoredPosition);
        move.OnReceiveMessage(new[] { "OnLeave", ((int)MoveEffect.eMoveDir.move_bottom).ToString() });
        Engine.Frame();
        Assert.Equal(-1440f / 30f, rt.anchoredPosition.y, 1);           // slides, then rests below
        Engine.Run(1f);
        // Once the slide is over the panel rests a full screen height down, at -1280.
        Assert.Equal(-1280f, rt.anchoredPosition.y);
        foreach (var dir in new[] { MoveEffect.eMoveDir.move_top, MoveEffect.eMoveDir.move_bottom })
        {
            move.inDir = dir;
            // Turning the object off and on starts the entrance again from the side set in inDir.
            rt.gameObject.SetActive(false);
            rt.gameObject.SetActive(true);
            // At 2560 per second, 0.3 s covers 768 of the 1280, which leaves 512 to go.
            Engine.Run(0.3f);
            Assert.Equal(dir == MoveEffect.eMoveDir.move_top ? -512f : 512f, rt.anchoredPosition.y, 1);   // Screen.height in 0.5 s
            Engine.Run(0.3f);
            Assert.Equal(0f, rt.anchoredPosition.y);
        }
        move.OnReceiveMessage(new[] { "OnLeave", ((int)MoveEffect.eMoveDir.move_left).ToString() });
        Engine.Run(1f);
        // Leaving left ends at x -720, and y is 0 from the last entrance.
        Assert.Equal(new Vector2(-720f, 0f), rt.anchoredPosition);
    }

    [Fact]
    public void ScrollbarEffectTurnsAPageOnAFastDragOnlyAndStopsAtTheLast()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Pages");
        var bar = rt.GetComponent<Scrollbar>();
        bar.handleRect = (RectTransform)rt.FindChild("Handle");
        for (int i = 0; i < 3; i++) bar.handleRect.FindChild("P" + i);
        // Three pages step the value by a third: 1 on the first page, 2/3 on the second and 1/3 on
        // the last.
        bar.value = 1f;
        var fx = rt.gameObject.AddComponent<ScrollbarEffect>();
        fx.minPos = 0.3f;
        int page = -1;
        // OnIndexChange reports the new page index; page stays -1 until the first turn.
        fx.OnIndexChange = i => page = i;
        Engine.Frame();
        GameObject p0 = bar.handleRect.GetChild(0).gameObject;
        // A quick 300 pixel drag to the left is enough to turn one page.
        EventSystem.Drag(p0, new Vector2(-300f, 0f));
        Engine.Run(1.5f);
        Assert.Equal(1, page);
        Assert.Equal(2f / 3f, bar.value, 2);
        EventSystem.Drag(p0, new Vector2(-100f, 0f), 30);   // slow and short: back to the page
        Engine.Run(1.5f);
        Assert.Equal(2f / 3f, bar.value, 2);
        // The first of these two drags reaches the last page. The second finds no page after it,
        // so page stays 2 and value stays 1/3.
        EventSystem.Drag(p0, new Vector2(-300f, 0f));
        Engine.Run(1.5f);
        EventSystem.Drag(p0, new Vector2(-300f, 0f));
        Engine.Run(1.5f);
        Assert.Equal(2, page);
        Assert.Equal(1f / 3f, bar.value, 2);
    }

    [Fact]
    public void ScrollbarInertiaEffectHoldsASlowDragAndCarriesAFlingOnToItsLowestPosition()
    {
        using var scene = new Scene();
        var rt = Node(scene, "List");
        rt.sizeDelta = new Vector2(0f, 2560f);   // twice its parent's height beyond it: lowest value 1280 / (3840 / 2)
        var bar = rt.GetComponent<Scrollbar>();
        bar.direction = Scrollbar.Direction.TopToBottom;
        bar.handleRect = (RectTransform)rt.FindChild("Handle");
        bar.value = 1f;
        rt.gameObject.AddComponent<ScrollbarInertiaEffect>();
        Engine.Frame();
        // 300 pixels over 20 frames is slow, so the bar only follows the drag: 300 / 3072 is about
        // 0.098, which leaves a value of about 0.90.
        EventSystem.Drag(bar.handleRect.gameObject, new Vector2(0f, 300f), 20);
        Engine.Run(1f);
        Assert.Equal(1f - 300f / (3840f * 0.8f), bar.value, 2);   // the free length of the bar
        // The same distance in one quick drag carries on by inertia and stops at the lowest value,
        // 1280 / 1920 = 2/3.
        EventSystem.Drag(bar.handleRect.gameObject, new Vector2(0f, 300f));
        Engine.Run(1f);
        Assert.Equal(1280f / 1920f, bar.value, 2);
    }

    [Fact]
    public void HorizontalLayoutScrollbarLinesUpItsChildrenAndStopsAtTheLast()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Strip");
        for (int i = 0; i < 3; i++) rt.FindChild("P" + i);
        rt.gameObject.AddComponent<HorizontalLayoutScrollbar>();
        Engine.Frame();
        // Before any drag the children are already one screen width apart, so child 1 is at 720.
        Assert.Equal(720f, ((RectTransform)rt.GetChild(1)).anchoredPosition.x);   // lined up before any drag
        // A drag far past the end stops with the last child at 0, so child 0 rests two widths to
        // the left, at -1440.
        EventSystem.Drag(rt.GetChild(0).gameObject, new Vector2(-2000f, 0f));
        Engine.Run(2f);
        Assert.Equal(-1440f, ((RectTransform)rt.GetChild(0)).anchoredPosition.x, 1);
        Assert.Equal(0f, ((RectTransform)rt.GetChild(2)).anchoredPosition.x, 1);
    }

    [Fact]
    public void VerticalLayoutScrollbarScrollsAnItemToTheTopAndOnToShowOneBelowTheView()
    {
        using var scene = new Scene();
        // A 500 high view whose head row takes 100.
        var rt = Sized(Node(scene, "List"), 720f, 500f);
        Sized((RectTransform)rt.FindChild("[Head]"), 720f, 100f);
        for (int i = 0; i < 3; i++) rt.FindChild("I" + i);
        var list = rt.gameObject.AddComponent<VerticalLayoutScrollbar>();
        // Six items of unequal height, more than the three reused rows I0 to I2.
        list.Heights = new[] { 100f, 300f, 50f, 300f, 100f, 250f };
        Engine.Frame();
        list.MoveByIndex(2, false);
        Assert.Equal(400f, list.PixPos);                                // the heights above it
        list.IsHideMoveTo(3, false);                                    // its bottom 50 below the body's 400
        Assert.Equal(450f, list.PixPos);
        list.MoveByIndex(5, false);                                     // shown: found among the reused rows, not moved
        list.IsHideMoveTo(5, false);
        // 850 is the sum of the heights above item 5: 100 + 300 + 50 + 300 + 100.
        Assert.Equal(850f, list.PixPos);
    }

    [Fact]
    public void ScrollbarAutoSizeCountsOneCellALineOnAHandleNarrowerThanACell()
    {
        using var scene = new Scene();
        // At 50 wide the handle is narrower than a cell, so each line holds one of the three
        // cells.
        var rt = Sized(Node(scene, "Bar"), 50f, 100f);
        var bar = rt.GetComponent<Scrollbar>();
        bar.handleRect = (RectTransform)rt.FindChild("Handle");
        for (int i = 0; i < 3; i++) bar.handleRect.FindChild("C" + i);
        rt.gameObject.AddComponent<ScrollbarAutoSize>();
        Engine.Frame();
        Assert.Equal(3 * 100f * 2, rt.sizeDelta.y);                     // three lines of the grid's 100 cells, twice
    }

    [Fact]
    public void GridLayoutSettingNumbersTheCellsOfItsItems()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Grid");
        var grid = rt.gameObject.AddComponent<GridLayoutGroupNew>();
        rt.gameObject.AddComponent<GridLayoutSetting>();
        for (int i = 0; i < 8; i++) rt.FindChild("C" + i + "/Text").GetComponent<Text>();
        // Eight items but MaxItemCount 6, so only the first six get their index as text.
        grid.MaxItemCount = 6;
        Engine.Frame();
        for (int i = 0; i < 6; i++) Assert.Equal(i.ToString(), rt.GetChild(i).GetComponentInChildren<Text>().text);
        // The seventh child is still C6, so numbering leaves the children in their order.
        Assert.Equal("C6", rt.GetChild(6).name);
    }

    [Fact]
    public void LoginPreEffectChainsItsFourSteps()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Login");
        rt.gameObject.AddComponent<LoginPreEffect>();
        // Checked right after AddComponent with no frame run: adding the component already links
        // No.1 to No.2 and No.3 to No.4.
        Assert.Same(rt.FindChild("No.2").gameObject, rt.FindChild("No.1").GetComponent<LoginPreEffect.No1>().Next);
        Assert.Same(rt.FindChild("No.4").gameObject, rt.FindChild("No.3").GetComponent<LoginPreEffect.No3>().Next);
    }

    [Fact]
    public void FlopEffectTurnsACardAwayInItsTimeAndBack()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Card");
        var flop = rt.gameObject.AddComponent<FlopEffect>();
        flop.FlopCLose(0.5f);
        Engine.Run(0.5f);
        // FlopCLose(0.5) turns the card to 90 degrees about y in half a second.
        Assert.Equal(90f, rt.localEulerAngles.y, 0);
        Engine.Run(0.5f);                                               // and stays there
        Assert.Equal(90f, rt.localEulerAngles.y, 3);
        flop.FlopOpen(0.5f);
        // The turn back is linear: after 0.3 of 0.5 s the angle is 90 × (1 − 0.3 / 0.5) = 36.
        Engine.Run(0.3f);
        Assert.Equal(36f, rt.localEulerAngles.y, 0);                    // back in its time too
        Engine.Run(0.2f);
        Assert.Equal(0f, rt.localEulerAngles.y, 0);
    }

    [Fact]
    public void ItemListViewAndMainIconListPlaceTheirItemsInRowsAndPlanListPagesSideBySide()
    {
        using var scene = new Scene();
        var items = Node(scene, "Items");
        var view = items.gameObject.AddComponent<ItemListView>();
        view.sortItem = new RectTransform[5];
        // Five sortItem entries fill a row of four and start a second row.
        for (int i = 0; i < 5; i++) view.sortItem[i] = Sized((RectTransform)items.FindChild("I" + i), 100f, 100f);
        var icons = Sized(Node(scene, "Icons"), 720f, 200f);
        // Seven 100 square icons at five to a row, so the last two wrap to the second row.
        for (int i = 0; i < 7; i++) Sized((RectTransform)icons.FindChild("Icon" + i), 100f, 100f).gameObject.AddComponent<Icon>();
        icons.gameObject.AddComponent<MainIconList>();
        var content = Node(scene, "Content");
        for (int i = 0; i < 3; i++) content.FindChild("Plan/Page" + i).gameObject.AddComponent<IconList>();
        content.FindChild("Plan").gameObject.AddComponent<PlanList>();
        Engine.Frame();
        Assert.Equal(new Vector2(3 * 170 + 85 + 20, -100f), view.sortItem[3].anchoredPosition);   // (720 - 2 * 20) / 4 a column
        // Item 4 wraps to the first column of the next row, 200 lower: half a column plus the 20
        // margin.
        Assert.Equal(new Vector2(85 + 20, -300f), view.sortItem[4].anchoredPosition);
        Assert.Equal(new Vector2(140 + 70 + 10, -300f), ((RectTransform)icons.GetChild(6)).anchoredPosition);   // (720 - 2 * 10) / 5
        // Three pages of 720 give a content width of 3 × 720 × 2 = 4320.
        Assert.Equal(3 * 720f * 2, content.sizeDelta.x);
        // Page 1 sits at 1080, one page width plus half a width.
        Assert.Equal(720f + 360f, ((RectTransform)content.FindChild("Plan/Page1")).anchoredPosition.x);
    }

    [Fact]
    public void TimeValueGoesToItsTargetInTheTimeGiven()
    {
        using var scene = new Scene();
        var tv = Node(scene, "Value").gameObject.AddComponent<TimeValue>();
        Engine.Frame();
        // From 0 to 1 in 1 s: halfway at 0.5 s, with TimeOver still false.
        tv.Set(0f, 1f, 1f);
        Engine.Run(0.5f);
        Assert.Equal(0.5f, tv.Value, 1);
        Assert.False(tv.TimeOver);
        // By 1.1 s the value rests on its target of 1 and TimeOver is true.
        Engine.Run(0.6f);
        Assert.Equal(1f, tv.Value, 3);
        Assert.True(tv.TimeOver);
    }

    [Fact]
    public void ImageLoadShowsTheTextureThatTheResourceXmlListsAndResourceManagerTellsLocalFilesByMd5()
    {
        using var scene = new Scene();
        string server = Path.Combine(scene.DataPath, "server");
        Directory.CreateDirectory(server);
        File.WriteAllBytes(Path.Combine(server, "logo.png"), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10,
            0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32, 8, 6, 0, 0, 0 });   // a PNG head: 64 x 32
        // a.png sits in the data folder itself, and the entries a and b both point at it.
        File.WriteAllText(Path.Combine(scene.DataPath, "a.png"), "abc");
        Directory.CreateDirectory(Path.Combine(scene.DataPath, "PRILAFEN/Resources"));   // below RootResourceDir, as on the phone
        // Four entries: logo on the server; a and b sharing a.png, a with a listed hash and b with
        // 0; and d, whose gone.png exists nowhere.
        File.WriteAllText(Path.Combine(scene.DataPath, "PRILAFEN/Resources/ImageSet.xml"), "<Resources><Resource name=\"Texture2D\" url=\"file://"
            + server + "\" dir=\"tex\"><File name=\"logo\" path=\"logo.png\" md5=\"0\"/><File name=\"a\" path=\"a.png\" "
            + "md5=\"900150983CD24FB0D6963F7D28E17F72\"/><File name=\"b\" path=\"a.png\" md5=\"0\"/><File name=\"d\" path=\"gone.png\" md5=\"0\"/></Resource></Resources>");
        var res = scene.Canvas.AddComponent<ResourceManager>().GetResource("Texture2D");
        var tm = scene.Canvas.AddComponent<Texture2DManager>();
        // Unknown and missing images get this error texture.
        tm.error = new Texture2D(2, 2);   // the error texture set in the inspector
        var image = Node(scene, "Logo").gameObject;
        image.AddComponent<ImageLoad>().spriteName = "logo";
        Node(scene, "Gone").gameObject.AddComponent<ImageLoad>().spriteName = "d";   // not on the server: the error texture
        Engine.Frame();
        // After one frame the image shows the wait texture while the file loads.
        Assert.Same(tm.wait, image.GetComponent<Image>().sprite.texture);
        Engine.Frame();
        // A frame later both the sprite and the node take the texture's 64 by 32 size.
        Assert.Equal(new Vector2(64f, 32f), image.GetComponent<Image>().sprite.rect.size);
        Assert.Equal(new Vector2(64f, 32f), ((RectTransform)image.transform).sizeDelta);
        Assert.Same(tm.error, Node(scene, "Gone").GetComponent<Image>().sprite.texture);
        // a with its listed hash is Local, while b with md5 0 on the same file is Server. c is not
        // listed, so it is Invalid, and loading it returns the error texture.
        Assert.Equal(ResourceManager.Resource.FileState.Local, res.CheckFileState("a"));
        Assert.Equal(ResourceManager.Resource.FileState.Server, res.CheckFileState("b"));
        Assert.Equal(ResourceManager.Resource.FileState.Invalid, res.CheckFileState("c"));
        Assert.Same(tm.error, tm.Load("c", null));
    }

    [Fact]
    public void UIHtmlViewShowsALoadedPageOnlyAndItsHeadClosesIt()
    {
        using var scene = new Scene();
        File.WriteAllText(Path.Combine(scene.DataPath, "page.html"), "<html/>");
        var go = Node(scene, "UIHtmlView").gameObject;
        // The view starts inactive; Enter takes the url and a callback that receives a time.
        go.SetActive(false);
        var view = go.AddComponent<UIHtmlView>();
        float used = -1f;
        view.Enter("file://" + scene.DataPath + "/page.html", t => used = t);
        Engine.Run(1f);
        // After a second the loaded page's web view is shown.
        Assert.True(go.transform.FindChild("Html").GetComponent<UniWebView>().shown);
        // Close hides the view, reports about the 1 second it was open through the callback, and
        // removes the UniWebView from Html.
        go.transform.FindChild("Head/Close").GetComponent<Button>().Press();
        Engine.Frame();
        Assert.False(go.activeSelf);
        Assert.Equal(1f, used, 1);
        Assert.Empty(go.transform.FindChild("Html").GetComponents<UniWebView>());
        // Entering a page that does not exist adds a web view again, but it is never shown.
        view.Enter("file://" + scene.DataPath + "/missing.html", null);
        Engine.Frame();
        Assert.False(go.transform.FindChild("Html").GetComponent<UniWebView>().shown);
    }

    [Fact]
    public void ContentListListsVideosAndQuestionsInOrderAndPassesOnClicks()
    {
        using var scene = new Scene();
        var rt = Node(scene, "Contents");
        // The fields are set while the node is inactive and the node is turned on afterwards, so
        // the list starts with its template and views already in place.
        rt.gameObject.SetActive(false);
        var list = rt.gameObject.AddComponent<ContentList>();
        list.itemTemplate = Sized((RectTransform)rt.FindChild("Tmp"), 600f, 100f).gameObject;
        list.listView = (RectTransform)rt.FindChild("View");
        list.listPlane = rt.FindChild("View/Plane");
        rt.gameObject.SetActive(true);
        ContentList.ListItem clicked = null;
        list.OnItemClick += item => clicked = item;
        // One video (idx 2) and two asks given out of order (3, then 1).
        var data = new IntroStudyData { voiceStudyData = { new VoiceStudyData { idx = 2, lable = "视频" } },
            textAskData = { new TextAskData { idx = 3, lable = "问答二" }, new TextAskData { idx = 1, lable = "问答一" } } };
        list.Contents = data;
        Transform second = list.listPlane.GetChild(1);
        // Rows are sorted by idx across both kinds, giving 1, 2, 3.
        Assert.Equal(new[] { 1, 2, 3 }, System.Array.ConvertAll(list.listPlane.GetComponentsInChildren<ContentList.ListItem>(), i => i.Idx));
        Assert.Equal("视频", second.FindChild("[Button]/[Lable]").GetComponent<Text>().text);
        // Rows step down by 101, so row 1 sits at -101. The video row shows Lock and hides Unlock.
        Assert.Equal(-101f, ((RectTransform)second).anchoredPosition.y);
        Assert.True(second.FindChild("[Button]/[Lock]").gameObject.activeSelf);
        Assert.False(second.FindChild("[Button]/[Unlock]").gameObject.activeSelf);
        // The view's height is 101 × 3 × 2 = 606 for the three rows.
        Assert.Equal(101f * 3 * 2, list.listView.sizeDelta.y);
        // Pressing a row's button passes its ListItem to OnItemClick.
        second.FindChild("[Button]").GetComponent<Button>().Press();
        Assert.Equal(2, clicked.Idx);
        // Setting Contents again rebuilds the rows: with the asks cleared one row is left, not
        // four.
        data.textAskData.Clear();
        list.Contents = data;
        Assert.Equal(1, list.listPlane.childCount);
    }

    [Fact]
    public void PopMessageBoxGrowsInCallsOkOrCancelOrClosesOnAClickAndGoesWhenCreatedFromTheBundle()
    {
        using var scene = new Scene();
        var box = Node(scene, "PopMessageBoxModal").gameObject.AddComponent<PopMessageBox>();
        object got = null;
        // An ok/cancel box with an ok callback, a cancel callback and a value handed to them; got
        // records which callback ran.
        box.ShowBox("确定要退出吗？", 0.1f, PopMessageBox.eCloseType.move_okcannel, v => got = v, v => got = "cancel", "values");
        Transform main = box.transform.FindChild("moveMain");
        Assert.Equal("确定要退出吗？", main.FindChild("txt_info").GetComponent<Text>().text);
        // The tap-to-close hint is hidden when the box has buttons.
        Assert.False(main.FindChild("txt_infoclick").gameObject.activeSelf);
        Engine.Run(0.5f);
        // By 0.5 s the box has grown to full scale.
        Assert.Equal(Vector3.one, main.localScale);
        main.FindChild("pnl_btns/btn_left").GetComponent<Button>().Press();
        // The left button calls the ok callback with the value passed to ShowBox.
        Assert.Equal("values", got);
        Engine.Run(0.5f);
        // Half a second later the box has hidden itself.
        Assert.False(box.gameObject.activeSelf);
        box.ShowBox("提示", 0.1f, PopMessageBox.eCloseType.move_click);
        // move_click hides the button panel, and a press on the box body closes it.
        Assert.False(main.FindChild("pnl_btns").gameObject.activeSelf);
        Engine.Run(0.5f);
        main.GetComponent<Button>().Press();
        Engine.Run(0.5f);
        Assert.False(box.gameObject.activeSelf);
        // The box is hidden, not destroyed; Unity's == would report a destroyed object as null.
        Assert.True(box != null);
        int oks = 0;                                                    // shown again: one button, one call a click
        box.ShowBox("提示", 0.1f, PopMessageBox.eCloseType.move_click);
        // Showing the box again adds no second Button to its body.
        Assert.Single(main.GetComponents<Button>());
        box.ShowBox("再问", 0.1f, PopMessageBox.eCloseType.move_okcannel, v => oks++);
        Engine.Run(0.5f);
        main.FindChild("pnl_btns/btn_left").GetComponent<Button>().Press();
        // One press gives one ok call.
        Assert.Equal(1, oks);
        Engine.Run(0.5f);
        scene.LoadBundle();
        // Built from the bundle under the canvas; btn_right runs the cancel callback with the
        // value 7.
        box = PopMessageBox.CreateBox(scene.Canvas.transform, "删除？", 0.1f, false, PopMessageBox.eCloseType.move_okcannel, v => got = "ok", v => got = v, 7);
        Assert.Same(scene.Canvas.transform, box.transform.parent);
        Assert.Equal("删除？", box.transform.FindChild("txt_info").GetComponent<Text>().text);
        Engine.Run(0.5f);
        box.transform.FindChild("pnl_btns/btn_right").GetComponent<Button>().Press();
        Assert.Equal(7, got);
        Engine.Run(0.5f);
        // A created box is destroyed once it closes, so box == null holds.
        Assert.True(box == null);
    }

    [Fact]
    public void MessageBoxTesterMovesAMessageInThatAClickMovesOutAgain()
    {
        using var scene = new Scene();
        scene.LoadBundle();
        var tester = Node(scene, "Tester");
        tester.gameObject.AddComponent<MessageBoxTester>();
        // After 2.5 s a box has been added as the tester's first child.
        Engine.Run(2.5f);
        var box = (RectTransform)tester.GetChild(0);
        Assert.Equal("是的噶速度噶速度过", box.FindChild("txt_info").GetComponent<Text>().text);
        Assert.Equal(-10f, box.anchoredPosition.x);   // Screen.width - width - offx
        // A click moves the box out, and it is then removed from the tester.
        EventSystem.Click(box.gameObject);
        Engine.Run(2.5f);
        Assert.Equal(0, tester.childCount);
    }

    [Fact]
    public void WaitMessageBoxTurnsItsImageUntilItLeaves()
    {
        using var scene = new Scene();
        scene.LoadBundle();
        var box = WaitMessageBox.CreateBox(scene.Canvas.transform, "请稍候", -90f);
        Assert.Equal("请稍候", box.transform.FindChild("txt_info").GetComponent<Text>().text);
        Engine.Run(1f);
        // -90 was passed in, and after 1 s the image reads 270, since localEulerAngles gives
        // angles from 0 to 360.
        Assert.Equal(270f, box.transform.FindChild("img_ration").localEulerAngles.z, 0);
        // Leave destroys the box without waiting for a frame.
        box.Leave();
        Assert.True(box == null);
    }
}
