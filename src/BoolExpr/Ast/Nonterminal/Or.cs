namespace VALMELOR.Logical.BoolExpr.Ast.Nonterminal
{
    public class Or : NonTerminal
    {
        public override bool Eval(object obj)
        {
            // Short-circuits, so Right is skipped when Left is true.
            return Left.Eval(obj) || Right.Eval(obj);
        }
    }
}
