/*
 * Conjunction node: Right is evaluated only when Left returns true, because of short-circuit &&.
 */
namespace VALMELOR.Logical.BoolExpr.Ast.Nonterminal
{
    public class And : NonTerminal
    {
        public override bool Eval(object obj)
        {
            return Left.Eval(obj) && Right.Eval(obj);
        }
    }
}
