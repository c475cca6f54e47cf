namespace VALMELOR.Logical.BoolExpr.Ast.Nonterminal
{
    public class Not : NonTerminal
    {
        public override bool Eval(object obj)
        {
            // Negates the single operand in Left.
            return !Left.Eval(obj);
        }
    }
}
