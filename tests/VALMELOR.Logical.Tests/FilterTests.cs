using VALMELOR.Logical.BoolExpr;

namespace VALMELOR.Logical.Tests;

public class FilterTests
{
    private static TemplateTag Entry()
    {
        var t = new TemplateTag { Name = "Report_2024", Description = "Quarterly Summary", RGB = 255, ItemLength = 4096, Deleted = DELETE_STATUS.DELETED };
        t.CheckState = ENTRY_SELECT_STATE.ENTRY_SELECT_CHECKED;
        return t;
    }

    private static bool Eval(string expr, object obj) => new AstBuilder(expr).Build().Eval(obj);

    [Fact]
    public void Filter_MatchesEntryByName()
    {
        Assert.True(Eval("Name = report_2024", Entry()));
        Assert.False(Eval("Name = other", Entry()));
        Assert.False(Eval("Name = report_2024", "report_2024")); // only IEntry objects can match
    }

    [Theory]
    [InlineData("Name = REPORT_2024", true)] // string: case is ignored
    [InlineData("Description = \"quarterly summary\"", true)] // quoted string with a space
    [InlineData("Name != report_2024", false)]
    [InlineData("Description inc \"ly sum\"", true)]
    [InlineData("Name re \"^\\D+_\\d+$\"", true)] // \D must stay "not a digit"
    [InlineData("Name re .*_2024", true)] // a bare value that starts with a symbol keeps it
    [InlineData("RGB > 255", false)] // Int32, at the boundary
    [InlineData("RGB >= 255", true)]
    [InlineData("RGB < 255", false)]
    [InlineData("RGB <= 255", true)]
    [InlineData("ItemLength = 4096", true)] // UInt64
    [InlineData("IsFolder = 1", true)] // Boolean
    [InlineData("Name != 2024", true)] // a number against a string property: its text
    [InlineData("RGB > abc", false)] // a literal of another kind compares with nothing
    [InlineData("Deleted = foo", false)] // an unknown enum name
    [InlineData("CheckState = ENTRY_SELECT_CHECKED", true)] // enum
    [InlineData("Deleted != NORMAL", true)]
    [InlineData("RGB = 255 or Name = x and Total = 5", true)] // and binds tighter than or
    [InlineData("(RGB = 255 or Name = x) and Total = 5", false)]
    [InlineData("!(Name = x) and !Deleted = NORMAL", true)]
    [InlineData("!RGB = 1 and Total = 5", false)] // ! takes one factor
    public void Filter_Operators(string expr, bool expected)
    {
        Assert.Equal(expected, Eval(expr, Entry()));
    }

    [Theory]
    [InlineData("Name ~ x")] // unknown operator
    [InlineData("= x")] // no property name
    [InlineData("Name = = x")] // no value
    public void Filter_InvalidExpression_Throws(string expr)
    {
        Assert.Throws<InvalidBoolExprException>(() => new AstBuilder(expr).Build());
    }

    // A property that has no value (null, or no such property) cannot match: the node is false.
    [Theory]
    [InlineData("AppName inc x")]
    [InlineData("AppName re x")]
    [InlineData("NoSuchProp = x")]
    [InlineData("Total = 99999999999999999999")] // number too big for a long
    public void Filter_MissingValue_IsFalse(string expr)
    {
        Assert.False(Eval(expr, Entry()));
    }
}
