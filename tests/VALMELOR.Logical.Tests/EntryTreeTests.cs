/*
 * Builds small Record trees in memory and checks the entry tree operations on them. These are
 * child list events and parent links, pre-order enumeration and walking, descendant lookups,
 * paths, pending-IO counts, property listing, enum flags and template tag lists. Tree supplies the
 * shared root(a(a1, a2(x)), b) sample and lookup by name.
 */
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical.Tests;

internal static class Tree
{
    public static Record Leaf(string name) => new Record { Name = name };

    public static Record Folder(string name, params IEntry[] kids)
    {
        // Only folders get IsFolder; leaves stay plain records.
        var r = new Record { Name = name, IsFolder = true };
        foreach (var k in kids) r.AddChild(k);
        return r;
    }

    /// <summary>root(a(a1, a2(x)), b)</summary>
    public static Record Sample() =>
        Folder("root", Folder("a", Leaf("a1"), Folder("a2", Leaf("x"))), Leaf("b"));

    /// <summary>
    /// Single throws when the name is missing or repeated, so names in a test tree must be unique.
    /// </summary>
    public static IEntry Find(this IEntry root, string name) => root.Enumerate(true).Single(e => e.Name == name);

    public static string Names(IEnumerable<IEntry> es) => string.Join(",", es.Select(e => e.Name));
}

public class EntryTreeTests
{
    [Fact]
    public void ChildList_RaisesEventsAndSetsParent()
    {
        var root = Tree.Folder("root");
        var log = new List<string>();
        // The add event carries the index the child took: a at 0, b at 1.
        root.ChildAdded += (s, c, i) => log.Add($"add {c.Name}@{i}");
        root.ChildRemoved += (s, c) => log.Add($"remove {c.Name}");
        root.ChildrenCleared += s => log.Add("clear");
        var a = Tree.Leaf("a");
        var b = Tree.Leaf("b");

        root.AddChild(a);
        root.AddChild(b);
        root.RemoveChild(a);
        root.RemoveChild(a); // not a child any more: no event
        // ClearChildren raises one clear event, not a remove event per child.
        root.ClearChildren();

        Assert.Same(root, b.Parent);
        Assert.Equal(new[] { "add a@0", "add b@1", "remove a", "clear" }, log);
        Assert.Equal(0, root.ChildrenCount);
    }

    [Fact]
    public void Enumerate_Walk_Count_ArePreOrderOverDescendants()
    {
        var root = Tree.Sample();
        var walked = new List<IEntry>();
        root.Walk(e => { walked.Add(e); return e.Name == "a" ? null! : e; }); // null skips a's subtree

        Assert.Equal("root,a,a1,a2,x,b", Tree.Names(root.Enumerate(true)));
        Assert.Equal("a,a1,a2,x,b", Tree.Names(root.Enumerate()));
        // Walk visits descendants only, not root, and a's null result keeps a1, a2 and x out.
        Assert.Equal("a,b", Tree.Names(walked));
        // Count covers descendants but not the entry itself: 5 under root, and 3 under a (a1, a2,
        // x).
        Assert.Equal(5, root.Count());
        Assert.Equal(3, root.Find("a").Count());
    }

    [Fact]
    public void Lookups_SearchDescendantsOnly()
    {
        var root = Tree.Sample();
        var x = root.Find("x");

        // Name lookup ignores case and skips the entry itself. ContainsChild searches the whole
        // subtree by ID, also without the entry itself.
        Assert.Same(x, root.GetEntryByName("X"));
        Assert.Null(root.GetEntryByName("root"));
        Assert.True(root.ContainsChild(x.ID));
        Assert.False(root.ContainsChild(root.ID));
        Assert.False(root.Find("a").ContainsChild(root.Find("b").ID));
    }

    [Fact]
    public void GetPathBetween_StopsAtUpOrRunsToRoot()
    {
        var root = Tree.Sample();
        var x = root.Find("x");

        // When up is an ancestor, the path starts at up's own name. When it is not, as with the
        // sibling b, the path runs to the top and includes root.
        Assert.Equal("/a/a2/x", x.GetPathBetween(root.Find("a")));
        Assert.Equal("/root/a/a2/x", x.GetPathBetween(root.Find("b")));
    }

    [Fact]
    public void CountIoPendingItems_CountsNewAndModifiedInSubtree()
    {
        var root = Tree.Sample();
        foreach (var e in root.Enumerate(true)) e.IOState = IOState.SAVED;
        root.Find("a1").IOState = IOState.NEW;
        root.Find("x").IOState = IOState.MODIFIED;
        root.Find("b").IOState = IOState.SAVING;

        // NEW and MODIFIED count, while SAVING and SAVED do not: root has a1 and x, and a2 has
        // only x.
        Assert.Equal(2, root.CountIoPendingItems());
        Assert.Equal(1, root.Find("a2").CountIoPendingItems());
    }

    [Fact]
    public void PropNameValue_ListsVisibleNonEmptyPropsInPropOrder()
    {
        var props = new TemplateTag { Name = "t", RGB = 255, Description = "d" }.PropNameValue();
        var bare = new TemplateTag().PropNameValue();

        // Keys follow property order and RGB's text is its decimal value; on the bare tag the null
        // Name and Description are left out.
        Assert.Equal(new[] { "Name", "RGB", "Description", "TargetCount", "CheckState" }, props.Keys);
        Assert.Equal("255", props["RGB"].Text);
        Assert.False(bare.ContainsKey("Name") || bare.ContainsKey("Description")); // null values left out
    }

    [Fact]
    public void SetEnumState_FlagsSubtree_AndGetEntryListFollowsIt()
    {
        var root = Tree.Sample();
        var a = root.Find("a");
        var raised = new List<(IEntry, bool)>();
        EntryEvent.OnEntryEnumedDelegate h = (e, s) => raised.Add((e, s));
        EntryEvent.EntryEnumed += h;
        try
        {
            // Before the flag is on, a's list is its direct children. After SetEnumState it covers
            // every descendant, x included.
            Assert.Equal("a1,a2", Tree.Names(a.GetEntryList()));
            a.SetEnumState(true);
        }
        finally { EntryEvent.EntryEnumed -= h; }

        Assert.Equal("a,a1,a2,x", Tree.Names(root.Enumerate(true).Where(e => e.IsEnumOn)));
        Assert.Equal("a1,a2,x", Tree.Names(a.GetEntryList()));
        // The event fires once, for a alone, though the whole subtree is flagged.
        Assert.Equal((a, true), Assert.Single(raised));
        // A null entry yields an empty list rather than throwing.
        Assert.Empty(((IEntry)null!).GetEntryList());
    }

    [Fact]
    public void GetEntryList_TemplateTagYieldsTargetsOverChildren()
    {
        var parent = Tree.Folder("tags");
        var tag = new TemplateTag { Name = "t" };
        parent.AddChild(tag);
        tag.AddChild(Tree.Leaf("child"));
        Assert.Equal("child", Tree.Names(tag.GetEntryList()));

        tag.AddTargetEntry(Tree.Leaf("target"));
        // Once a target is added, the tag's list gives its targets instead of its children.
        Assert.Equal("target", Tree.Names(tag.GetEntryList()));
    }
}
