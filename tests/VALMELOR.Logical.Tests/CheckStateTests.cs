using VALMELOR.Logical.Extensions;
using VALMELOR.Logical.Utils;
using static VALMELOR.Logical.ENTRY_SELECT_STATE;

namespace VALMELOR.Logical.Tests;

public class CheckStateTests
{
    [Fact]
    public void SetChecked_OneChildGraysAncestors_AllChildrenCheckParent()
    {
        var root = Tree.Sample(); // root(a(a1, a2(x)), b)
        var a = root.Find("a");

        var touched = root.Find("x").SetChecked(true); // x, then a2, a, root refreshed
        Assert.Equal(4, touched);
        Assert.Equal(ENTRY_SELECT_CHECKED, root.Find("a2").CheckState); // its only child
        Assert.Equal(ENTRY_SELECT_GRAY, a.CheckState);
        Assert.Equal(ENTRY_SELECT_GRAY, root.CheckState); // a gray child forces gray

        root.Find("a1").SetChecked(true);
        Assert.Equal(ENTRY_SELECT_CHECKED, a.CheckState);
        Assert.Equal(ENTRY_SELECT_GRAY, root.CheckState);

        root.Find("b").SetChecked(true);
        Assert.Equal(ENTRY_SELECT_CHECKED, root.CheckState);

        a.SetChecked(false);
        Assert.All(a.Enumerate(true), e => Assert.Equal(ENTRY_SELECT_UNCHECKED, e.CheckState));
        Assert.Equal(ENTRY_SELECT_GRAY, root.CheckState);
    }

    [Fact]
    public void SetChecked_FolderSetsSubtree_NotifyAndAffectParentAreHonoured()
    {
        var root = Tree.Sample();
        var a = root.Find("a");
        var raised = new List<IEntry>();
        EntryEvent.OnEntryCheckedDelegate h = (e, s) => raised.Add(e);
        EntryEvent.EntryChecked += h;
        try
        {
            Assert.Equal(4, a.SetChecked(true, notify: false, affectParent: false)); // a, a1, a2, x
            Assert.Equal(ENTRY_SELECT_UNCHECKED, root.CheckState);
            Assert.Empty(raised);

            Assert.Equal(5, a.SetChecked(true)); // plus root
            Assert.Equal(ENTRY_SELECT_GRAY, root.CheckState);
            Assert.Same(a, Assert.Single(raised));
        }
        finally { EntryEvent.EntryChecked -= h; }

        Assert.All(a.Enumerate(true), e => Assert.Equal(ENTRY_SELECT_CHECKED, e.CheckState));
    }

    [Fact]
    public void CheckEntriesRange_SetsTopmostEntriesOnce_ThenRefreshesParents()
    {
        var root = Tree.Sample();
        var list = new List<IEntry> { root.Find("a"), root.Find("x"), root.Find("b"), root.Find("a1") };

        // a covers x, so only a (4 entries) and b (1) are set; their shared parent root is refreshed once.
        Assert.Equal(6, EntUtils.CheckEntriesRange(list, 0, 3, true));
        Assert.All(root.Enumerate(true), e => Assert.Equal(ENTRY_SELECT_CHECKED, e.CheckState));

        // end is exclusive: only a1 (index 3) is unchecked; a and root go gray.
        Assert.Equal(3, EntUtils.CheckEntriesRange(list, 3, 4, false));
        Assert.Equal(ENTRY_SELECT_UNCHECKED, root.Find("a1").CheckState);
        Assert.Equal(ENTRY_SELECT_GRAY, root.Find("a").CheckState);
        Assert.Equal(ENTRY_SELECT_GRAY, root.CheckState);
        Assert.Equal(0, EntUtils.CheckEntriesRange(list, 2, 2, true));
    }
}
