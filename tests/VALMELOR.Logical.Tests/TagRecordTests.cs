/*
 * Checks that a template tag keeps its target entries and counts in step with its parent record,
 * and that leaf search works through nested folders. It also checks that EntUtils.Distinct drops
 * repeated names and that the IOState flag helpers combine and clear as expected. Tree.Folder and
 * Tree.Leaf build the fixtures, and Parse turns a shape string into a record tree so one theory
 * can cover many nestings.
 */
using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Utils;

namespace VALMELOR.Logical.Tests;

public class TagRecordTests
{
    /// <summary>
    /// The tag is the only child of a folder, so every change to the tag's counts can be checked
    /// against the parent's Total.
    /// </summary>
    private static (Record parent, TemplateTag tag) TagUnderParent()
    {
        var tag = new TemplateTag { Name = "t" };
        var parent = Tree.Folder("tags", tag);
        return (parent, tag);
    }

    [Fact]
    public void TargetEntries_UpdateCountsOnTagAndParent()
    {
        var (parent, tag) = TagUnderParent();
        var changed = new List<string?>();
        tag.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        var x = Tree.Leaf("x");
        // Starting from SAVED means the IsModified assertion below can only pass because
        // AddTargetEntry marked the tag.
        tag.IOState = IOState.SAVED;

        tag.AddTargetEntry(x);
        tag.AddTargetEntry(Tree.Leaf("y"));
        tag.AddTargetEntry(null!); // ignored
        // Two real targets give 2 for each count, and the parent's Total rises with the tag's; the
        // null add changes nothing.
        Assert.Equal((2, 2, 2, 2), (tag.TargetCount, tag.ChildrenCount, tag.Total, parent.Total));
        Assert.Contains("TargetCount", changed);
        Assert.True(tag.IsModified());

        tag.RemoveTargetEntry(x);
        tag.RemoveTargetEntry(null!); // ignored
        // Removing x drops every count to 1, on the tag and on the parent alike.
        Assert.Equal((1, 1, 1), (tag.TargetCount, tag.Total, parent.Total));
        Assert.DoesNotContain(x, tag.TargetEntrys);
    }

    [Fact]
    public void AfterLoaded_RebuildsTotalAndAddsItToParent()
    {
        var (parent, tag) = TagUnderParent();
        // With the parent preset to 3, AfterLoaded adds the tag's rebuilt total of 2 on top,
        // giving 5, rather than overwriting it.
        parent.Total = 3;
        tag.TargetEntrys = new List<IEntry> { Tree.Leaf("x"), Tree.Leaf("y") };
        tag.AfterLoaded();
        Assert.Equal((2, 5), (tag.Total, parent.Total));

        // A tag with no parent still loads, and it still counts later additions: one loaded plus
        // one added gives 2.
        var orphan = new TemplateTag { TargetEntrys = new List<IEntry> { Tree.Leaf("z") } };
        orphan.AfterLoaded(); // no parent: no throw
        orphan.AddTargetEntry(Tree.Leaf("w"));
        Assert.Equal((2, 2), (orphan.Total, orphan.TargetCount));
    }

    // L = leaf record, F = folder record, T = template tag; children in parentheses.
    [Theory]
    [InlineData("L", true)]
    [InlineData("F", false)]
    [InlineData("T", false)]
    [InlineData("F(F(F(L)))", true)]
    [InlineData("F(F,F(F))", false)]
    [InlineData("F(F,F(F,L))", true)] // an empty folder does not end the search
    public void HasLeaf_HasRecordLeaf_FindLeafRecordsInNestedFolders(string shape, bool expected)
    {
        int i = 0;
        var rec = Parse(shape, ref i);
        Assert.Equal(expected, rec.HasLeaf);
        Assert.Equal(expected, rec.HasRecordLeaf());
    }

    /// <summary>
    /// A recursive reader. A letter makes a record, and a following '(' opens a comma-separated
    /// child list whose closing ')' is skipped by i++. Tracing "F(F,L)": F at 0, '(' at 1, F at 2,
    /// ',' at 3, L at 4, ')' at 5, and i ends at 6. There are no bounds checks, so shapes must be
    /// well formed.
    /// </summary>
    private static Record Parse(string s, ref int i)
    {
        var r = s[i] == 'T' ? new TemplateTag() : new Record { IsFolder = s[i] == 'F' };
        if (++i < s.Length && s[i] == '(')
        {
            do { i++; r.AddChild(Parse(s, ref i)); } while (s[i] == ',');
            i++;
        }
        return r;
    }

    [Fact]
    public void Distinct_KeepsFirstPerValue_AndEveryNull()
    {
        // Names run x, y, none, x, none, y. The first x and first y are kept, both unnamed Records
        // (indices 2 and 4) are kept, and the later duplicates 3 and 5 are dropped.
        var es = new List<IEntry> { Tree.Leaf("x"), Tree.Leaf("y"), new Record(), Tree.Leaf("x"), new Record(), Tree.Leaf("y") };
        var kept = EntUtils.Distinct(es, "name");
        Assert.Equal(new[] { es[0], es[1], es[2], es[4] }, kept);
    }

    [Fact]
    public void IoStateFlags_CombineAndClear()
    {
        var d = new StorageEntry();
        Assert.True(d.IsNew());
        Assert.False(d.IsSaved());

        // SetModified and SetSaving add flags on top of NEW. ClearSaving removes only SAVING,
        // while SetSaved replaces the whole state with SAVED alone.
        d.SetModified();
        d.SetSaving();
        Assert.True(d.IsNew() && d.IsModified() && d.IsSaving());

        d.ClearSaving();
        Assert.Equal(IOState.NEW | IOState.MODIFIED, d.IOState);

        d.SetSaved();
        Assert.Equal(IOState.SAVED, d.IOState);
        Assert.True(d.IsSaved());
        Assert.False(d.IsNew() || d.IsModified() || d.IsSaving());
    }
}
