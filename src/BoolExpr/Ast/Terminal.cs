/*
 * Literal values held by comparison leaves. Name and String wrap text and Number wraps an Int64,
 * and all of them expose it through the untyped Value that NameOpValue compares against.
 */
using System;

namespace VALMELOR.Logical.BoolExpr.Ast
{
    public abstract class Terminal
    {
        public object? Value { get; set; }
    }

    public class Name : Terminal
    {
        public Name(string value)
        {
            Value = value;
        }
    }

    public class Number : Terminal
    {
        public Number(Int64 value)
        {
            Value = value;
        }
    }

    public class String : Terminal
    {
        public String(string value)
        {
            Value = value;
        }
    }
}
