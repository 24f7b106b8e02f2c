/*
 * Drives the memory palace section through taps, typing, toggles and Escape, and checks both the
 * shown rows and the static MemPalaceSets data behind them. Every test but the default-name one
 * builds a Scene and calls Open. Open first clears the statics that outlive a scene: the palace
 * dictionary, its flags, the loaded-set mark, four singletons and the main panel. It then wires
 * the section up as the app does and turns it on. Palace, Places and Place find rows by their
 * shown text, skipping hidden rows and the [Head] row. The restart test reads the file that
 * CodeAutoSave wrote and hands its text to a second scene through that scene's data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GlobalUtility;
using UnityEngine;
using UnityEngine.UI;
using xmlSets;
using Xunit;

/// <summary>The memory palace (issue 8): UIMemPalace with its list UIMyPalace and one palace UIEditPalace,
/// joined as AppMain joins them (the bundle, ImageCloud, UICodeLibary, CodeAutoSave, the section hidden until its icon opens it).</summary>
public class MemPalaceTests : SceneTests
{
    /// <summary>
    /// File name of the palace sets. ResetStatics clears its loaded mark, and the restart test
    /// writes the saved text under this name in the new scene's data folder.
    /// </summary>
    static readonly string SetsName = "MemPalaceSets.xml.bytes";

    /// <summary>Forgets the statics that outlive a scene: the palace sets, the loaded-set marks, the singletons.</summary>
    static void ResetStatics()
    {
        // The dictionary and its flags are static, so without this a palace added in one test
        // would still be listed in the next.
        MemPalaceSets.palaceGroups.Clear();
        MemPalaceSets.IsDirty = MemPalaceSets.IsReady = MemPalaceSets.IsLocked = false;
        // Dropping the mark makes the next Open load the sets again, from the data folder when a
        // file is there, as the restart test needs.
        GUConfig.hasLoadSet.Remove(SetsName);
        // Each of these four types keeps an instance in a private static _This. Nulling it by
        // reflection keeps the new scene from finding an object of a disposed scene through it.
        foreach (var t in new[] { typeof(ImageCloud), typeof(UICodeLibary), typeof(UIMemPalace), typeof(CodeAutoSave) })
            t.GetField("_This", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        AppMain.mainPanel = null;
    }

    /// <summary>The section as AppMain sets it up, opened by its icon; returns the MemPalace node.</summary>
    static Transform Open(Scene scene)
    {
        // The reset comes before any component is added, so everything added below starts from
        // empty sets and cleared singletons.
        ResetStatics();
        scene.LoadBundle();
        scene.Canvas.AddComponent<ImageCloud>();
        scene.Canvas.AddComponent<CodeAutoSave>();
        var lib = scene.Canvas.transform.FindChild("CodeLibary");
        // Lays out the image library from the lines of main.prefab under CodeLibary, then hides
        // it; only the picture edit button opens it.
        Scene.Layout(lib.gameObject, "CodeLibary");
        lib.gameObject.AddComponent<UICodeLibary>().gameObject.SetActive(false);
        AppMain.mainPanel = scene.Canvas.transform.FindChild("MainPanel").gameObject;
        var node = scene.Canvas.transform.FindChild("MemPalace");
        // The node is inactive when UIMemPalace is added, so the component's Unity setup waits
        // until the node is turned on below, by which time IsInitTest is already true.
        node.gameObject.SetActive(false);
        node.gameObject.AddComponent<UIMemPalace>().IsInitTest = true;
        // Hiding the main panel, turning the section on and running one frame is how the icon
        // opens it; the tests reopen the section with these same three steps.
        AppMain.SetMainPanelActive(false);
        node.gameObject.SetActive(true);
        Engine.Frame();
        return node;
    }

    static void Toggle(Transform t) { t.GetComponent<Toggle>().Press(); Engine.Frame(); }

    /// <summary>The shown list item of a palace by its name.</summary>
    static Transform Palace(Transform mem, string name)
    {
        var handle = mem.FindChild("myPalace/Home/Handle");
        // Reused rows stay under the handle but are hidden when unused, so only active rows other
        // than [Head] count. The result is null when no shown row has the name, which the removal
        // asserts rely on.
        return handle.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf && t.name != "[Head]" && Text(t.FindChild("Name")) == name);
    }

    /// <summary>The shown places of the open palace: (number, name).</summary>
    static string[] Places(Transform mem)
    {
        // Reads the rows in child order; for the office palace this gives 1.前台 through 4.会议室.
        return mem.FindChild("myPalace/editPalace/Codes/Scrollbar/Handle").Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => Text(t.FindChild("Number")) + "." + Text(t.FindChild("Name"))).ToArray();
    }

    static Transform Place(Transform mem, int number)
    {
        // First throws when no shown row carries the number, so a missing place fails the test at
        // once.
        return mem.FindChild("myPalace/editPalace/Codes/Scrollbar/Handle").Cast<Transform>()
            .First(t => t.gameObject.activeSelf && Text(t.FindChild("Number")) == number.ToString());
    }

    [Fact]
    public void ListShowsThePalacesOfTheDefaultSetsWithTheirPlaces()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            // Each place is written as number, dot, name and a space, the last place too.
            Assert.Equal("1.门口 2.鞋柜 3.沙发 4.电视 5.餐桌 ", Text(Palace(mem, "我的家").FindChild("Desc")));
            Assert.Equal("1.前台 2.电梯 3.工位 4.会议室 ", Text(Palace(mem, "办公室").FindChild("Desc")));
            // Remove shows only on the chosen row in edit mode, and edit mode is off after Open.
            Assert.False(Palace(mem, "我的家").FindChild("Remove").gameObject.activeSelf);
        }
    }

    [Fact]
    public void AddPalaceShowsANewNumberedPalaceInEditMode()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            Click(mem.FindChild("myPalace/Menu/Add/Add"));
            Click(mem.FindChild("myPalace/Menu/Add/Add"));
            Assert.NotNull(Palace(mem, "请编辑1"));
            Assert.NotNull(Palace(mem, "请编辑2"));
            // Adding a palace turns the list's edit toggle on, and its label switches to the
            // cancel text.
            Assert.True(mem.FindChild("myPalace/Menu/Edit/Toggle").GetComponent<Toggle>().isOn);
            Assert.Equal("取消编辑", Text(mem.FindChild("myPalace/Menu/Edit/Toggle/EditLabel")));
            // New palaces come after the two default ones, and the sets are marked dirty for
            // CodeAutoSave.
            Assert.Equal(new[] { "我的家", "办公室", "请编辑1", "请编辑2" }, MemPalaceSets.palaceGroups.Keys.ToArray());
            Assert.True(MemPalaceSets.IsDirty);

            Click(Palace(mem, "请编辑1"));                          // removed, then one added in the same visit: the removed one stays away
            Click(Palace(mem, "请编辑1").FindChild("Remove"));
            // The highest numbered default name left is 请编辑2, so this add gives 请编辑3 rather than
            // reusing 1.
            Click(mem.FindChild("myPalace/Menu/Add/Add"));
            // Both sides are sorted by ordinal before comparing, so the test does not depend on
            // which row a palace lands in; rows with an empty name are left out.
            var shown = mem.FindChild("myPalace/Home/Handle").Cast<Transform>()
                .Where(t => t.gameObject.activeSelf && t.name != "[Head]").Select(t => Text(t.FindChild("Name"))).Where(n => n != "");
            var kept = new[] { "办公室", "我的家", "请编辑2", "请编辑3" };
            Assert.Equal(kept, shown.OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(kept, MemPalaceSets.palaceGroups.Keys.OrderBy(n => n, StringComparer.Ordinal));

            Click(Palace(mem, "请编辑3"));                          // removed, then the list reopened: a palace added in its row shows
            Click(Palace(mem, "请编辑3").FindChild("Remove"));
            // Back leaves the section; the next three lines are the icon's way of opening it
            // again.
            Click(mem.FindChild("myPalace/Head/Back"));
            AppMain.SetMainPanelActive(false);
            mem.gameObject.SetActive(true);
            Engine.Frame();
            // With 请编辑3 removed the highest left is again 请编辑2, so the name 请编辑3 is handed out
            // once more.
            Click(mem.FindChild("myPalace/Menu/Add/Add"));
            Assert.NotNull(Palace(mem, "请编辑3"));
        }
    }

    [Fact]
    public void DefaultNameCountsOnFromTheHighestNumberedDefaultName()
    {
        // Needs no scene: it calls MemPalaceSets.Add directly on the cleared static dictionary.
        ResetStatics();
        foreach (var n in new[] { "请编辑3", "请编辑", "请编辑x", "请编辑12abc" })
            MemPalaceSets.palaceGroups.Add(n, new PalaceGroup { name = n });
        // Of the four names only 请编辑3 is the prefix followed by a whole number. The bare prefix,
        // 请编辑x and 请编辑12abc are not counted, so the next names are 4 and then 5.
        Assert.Equal("请编辑4", MemPalaceSets.Add("1").name);
        Assert.Equal("请编辑5", MemPalaceSets.Add("1").name);
        MemPalaceSets.palaceGroups.Clear();
        // With no palaces at all the count starts at 1.
        Assert.Equal("请编辑1", MemPalaceSets.Add("1").name);
    }

    [Fact]
    public void RenamedPalaceStillTakesPlacesAndCanBeRemoved()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            Toggle(mem.FindChild("myPalace/Menu/Edit/Toggle"));
            var office = Palace(mem, "办公室");                     // a name in use keeps the old name
            Click(office);
            // A name that another palace already has is refused: the row and the dictionary keep
            // 办公室, in its place.
            Type(office.FindChild("Name/InputName"), "我的家");
            Assert.Equal("办公室", Text(office.FindChild("Name")));
            Assert.Equal(new[] { "我的家", "办公室" }, MemPalaceSets.palaceGroups.Keys.ToArray());
            var home = Palace(mem, "我的家");
            Click(home);
            Assert.True(home.FindChild("Remove").gameObject.activeSelf);
            // A free name is taken, and the dictionary key follows it, as the lookup under 书房
            // below shows.
            Type(home.FindChild("Name/InputName"), "书房");
            Assert.Equal("书房", Text(home.FindChild("Name")));
            Toggle(mem.FindChild("myPalace/Menu/Edit/Toggle"));
            // Turning edit mode off hides the name fields.
            Assert.False(home.FindChild("Name/InputName").gameObject.activeSelf);

            Click(home);                                            // open the renamed palace and add a place
            Assert.Equal("书房", Text(mem.FindChild("myPalace/editPalace/Head/Title")));
            // The renamed palace still has the five places of 我的家. The added one is number 6 with
            // the default place name, and the entry under the new key holds six labels.
            Click(mem.FindChild("myPalace/editPalace/Menu/Add/Add"));
            Assert.Equal("6.请编辑名称", Places(mem).Last());
            Assert.Equal(6, MemPalaceSets.palaceGroups["书房"].Lables.Count);
            Click(mem.FindChild("myPalace/editPalace/Head/Back"));

            Toggle(mem.FindChild("myPalace/Menu/Edit/Toggle"));    // remove it: the next one moves up into its row
            // Row position of the palace about to be removed; after the removal 办公室 must sit at
            // exactly this anchoredPosition.
            var top = ((RectTransform)home).anchoredPosition;
            Click(home);
            Click(home.FindChild("Remove"));
            Assert.Null(Palace(mem, "书房"));
            Assert.Equal(new[] { "办公室" }, MemPalaceSets.palaceGroups.Keys.ToArray());
            Assert.Equal(top, ((RectTransform)Palace(mem, "办公室")).anchoredPosition);
            Click(Palace(mem, "办公室"));                            // and the last one too
            Click(Palace(mem, "办公室").FindChild("Remove"));
            // Removing the last palace leaves the dictionary empty.
            Assert.Empty(MemPalaceSets.palaceGroups);
        }
    }

    [Fact]
    public void PlacesAreAddedRenamedAndRemovedAndRenumbered()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            var office = Palace(mem, "办公室");
            Click(office);
            // Opening a palace hides the list's handle while its places show.
            Assert.False(mem.FindChild("myPalace/Home/Handle").gameObject.activeSelf);
            Assert.Equal(new[] { "1.前台", "2.电梯", "3.工位", "4.会议室" }, Places(mem));

            Click(mem.FindChild("myPalace/editPalace/Menu/Add/Add"));   // adding turns edit mode on
            var added = Place(mem, 5);
            // Tapping a place selects it and shows its Remove button. Selecting another place
            // moves Remove to that one, so only one row shows it at a time.
            Click(added);
            Type(added.FindChild("InputName"), "茶水间");
            var second = Place(mem, 2);
            Click(second);
            Assert.False(added.FindChild("Remove").gameObject.activeSelf);
            Click(second.FindChild("Remove"));
            // Removing place 2 renumbers the rest from 1, and the stored labels and the list row's
            // description follow at once.
            Assert.Equal(new[] { "1.前台", "2.工位", "3.会议室", "4.茶水间" }, Places(mem));
            Assert.Equal(new[] { "前台", "工位", "会议室", "茶水间" }, MemPalaceSets.palaceGroups["办公室"].Lables.Select(l => l.name));
            Assert.Equal("1.前台 2.工位 3.会议室 4.茶水间 ", Text(office.FindChild("Desc")));

            Click(mem.FindChild("myPalace/editPalace/Head/Back"));     // back to the list; reopening shows the same places
            Assert.True(mem.FindChild("myPalace/Home/Handle").gameObject.activeSelf);
            Click(office);
            Assert.Equal(new[] { "1.前台", "2.工位", "3.会议室", "4.茶水间" }, Places(mem));
            // The place view's edit toggle is off again after reopening, though adding had turned
            // it on.
            Assert.False(mem.FindChild("myPalace/editPalace/Menu/Edit/Toggle").GetComponent<Toggle>().isOn);
        }
    }

    [Fact]
    public void DescriptionStopsAfterSeventyCharactersWithDotsOnlyWhenPlacesRemain()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            var home = Palace(mem, "我的家");
            Click(home);
            var add = mem.FindChild("myPalace/editPalace/Menu/Add/Add");
            // 5 default places plus 6 added gives 11. The first five take 5 characters each (25),
            // places 6 to 9 take 8 each (57), and place 10 takes 9 (66), so place 11 spans
            // characters 67 to 75. It is the last place, so there are no dots.
            for (int i = 0; i < 6; i++) Click(add);                 // 11 places: the 70th character falls in the last one
            string full = "1.门口 2.鞋柜 3.沙发 4.电视 5.餐桌 6.请编辑名称 7.请编辑名称 8.请编辑名称 9.请编辑名称 10.请编辑名称 11.请编辑名称 ";
            Assert.Equal(full, Text(home.FindChild("Desc")));
            // With a 12th place the text still stops after place 11, and the dots mark the place
            // left out.
            Click(add);
            Assert.Equal(full + "...", Text(home.FindChild("Desc")));
        }
    }

    [Fact]
    public void PictureIsChosenFromTheImageLibraryInEditMode()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            Click(Palace(mem, "我的家"));
            var edit = mem.FindChild("myPalace/editPalace/Codesimg/Image/ImageEdit");
            // The picture edit button stays hidden until the place view's edit mode is on.
            Assert.False(edit.gameObject.activeSelf);
            Toggle(mem.FindChild("myPalace/editPalace/Menu/Edit/Toggle"));
            Click(edit);
            var lib = mem.FindChild("CodeLibary");
            Assert.True(lib.gameObject.activeSelf);
            // Half a second lets the library fill in; its back label names the palace being
            // edited.
            Engine.Run(0.5f);
            Assert.Equal("< 我的家", Text(lib.FindChild("Head/Close/Back")));
            var images = lib.FindChild("ImageView/Scrollbar/Handle").GetComponentsInChildren<WebImage>();
            Assert.Equal(3, images.Length);                       // the first group of CodeLibary.xml
            // Choosing an image closes the library, stores the image's Name on the palace and
            // shows it, and marks the sets dirty.
            Click(images[1].transform);
            Assert.False(lib.gameObject.activeSelf);
            Assert.Equal(images[1].Name, MemPalaceSets.palaceGroups["我的家"].image);
            Assert.Equal(images[1].Name, mem.FindChild("myPalace/editPalace/Codesimg/Image").GetComponent<WebImage>().Name);
            Assert.True(MemPalaceSets.IsDirty);
            Click(edit);                                            // closed without a choice, the picture stays
            Click(lib.FindChild("Head/Close"));
            Assert.Equal(images[1].Name, MemPalaceSets.palaceGroups["我的家"].image);
            Assert.Equal(images[1].Name, mem.FindChild("myPalace/editPalace/Codesimg/Image").GetComponent<WebImage>().Name);
            Toggle(mem.FindChild("myPalace/editPalace/Menu/Edit/Toggle"));
            // Leaving edit mode hides the picture edit button again.
            Assert.False(edit.gameObject.activeSelf);
        }
    }

    [Fact]
    public void EscapeAndBackLeaveThePalaceThenTheSectionForTheMainPanel()
    {
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            Click(Palace(mem, "我的家"));
            // The first Escape closes the open palace and shows the list again, with no place item
            // left under the place list.
            Input.PressKey(KeyCode.Escape); Engine.Frame();
            Assert.False(mem.FindChild("myPalace/editPalace").gameObject.activeSelf);
            Assert.True(mem.FindChild("myPalace/Home/Handle").gameObject.activeSelf);
            Assert.Empty(mem.FindChild("myPalace/editPalace/Codes/Scrollbar/Handle").GetComponentsInChildren<UIEditPalace.UIEditPalace_Item>());
            // A second Escape leaves the section and shows the main panel.
            Input.PressKey(KeyCode.Escape); Engine.Frame();
            Assert.False(mem.gameObject.activeSelf);
            Assert.True(AppMain.mainPanel.activeSelf);

            AppMain.SetMainPanelActive(false);                      // the icon opens it again, Back leaves it
            mem.gameObject.SetActive(true);
            Engine.Frame();
            Assert.NotNull(Palace(mem, "办公室"));
            // Back also works with edit mode on, and it switches edit mode off as it leaves.
            Toggle(mem.FindChild("myPalace/Menu/Edit/Toggle"));
            Click(mem.FindChild("myPalace/Head/Back"));
            Assert.False(mem.gameObject.activeSelf);
            Assert.True(AppMain.mainPanel.activeSelf);
            Assert.False(mem.FindChild("myPalace/Menu/Edit/Toggle").GetComponent<Toggle>().isOn);
        }
    }

    [Fact]
    public void ChangesAreSavedByAutoSaveAndLoadedAfterARestart()
    {
        string saved;
        using (var scene = new Scene())
        {
            var mem = Open(scene);
            Click(mem.FindChild("myPalace/Menu/Add/Add"));
            Toggle(mem.FindChild("myPalace/Menu/Edit/Toggle"));
            Click(Palace(mem, "请编辑1"));
            Click(mem.FindChild("myPalace/editPalace/Menu/Add/Add"));
            var place = Place(mem, 1);
            Click(place);
            Type(place.FindChild("InputName"), "大门");
            // The Scene emptied the data folder, so nothing has been written before the timer
            // runs.
            Assert.False(File.Exists(AppConfig.MemPalaceSetPath));
            Engine.Run(5.5f);                                       // CodeAutoSave saves every 5 seconds
            Assert.True(File.Exists(AppConfig.MemPalaceSetPath));
            // Saving clears IsDirty.
            Assert.False(MemPalaceSets.IsDirty);
            saved = File.ReadAllText(AppConfig.MemPalaceSetPath);
        }
        using (var scene = new Scene())
        {
            // The second Scene empties the folder again, so the saved text goes in after the Scene
            // is built and before Open, whose reset lets the sets load anew.
            File.WriteAllText(Path.Combine(scene.DataPath, SetsName), saved);   // the user's file is read from persistentDataPath
            var mem = Open(scene);
            Assert.Equal("1.大门 ", Text(Palace(mem, "请编辑1").FindChild("Desc")));
            Assert.NotNull(Palace(mem, "我的家"));
            // The loaded file brings back the default palaces together with the added one and its
            // renamed place.
            Assert.Equal(new[] { "我的家", "办公室", "请编辑1" }, MemPalaceSets.palaceGroups.Keys.ToArray());
        }
    }
}
