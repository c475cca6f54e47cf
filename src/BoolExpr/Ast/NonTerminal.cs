/*
 * Abstract base for expression nodes with two child expressions, Left and Right, each evaluated
 * against the same object.
 */
namespace VALMELOR.Logical.BoolExpr.Ast
{
    public abstract class NonTerminal : BooleanExpression
    {
        public BooleanExpression Left { get; set; }

        public BooleanExpression Right { get; set; }

        public abstract bool Eval(object obj);
    }
}
