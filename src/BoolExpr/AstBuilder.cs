/*
 * Parses a filter string into a tree of And, Or, Not and NameOpValue nodes by recursive descent,
 * following the grammar in the comment below. One token of lookahead lives in m_tok. Each parsing
 * method leaves its finished subtree in m_root and the next unconsumed token in m_tok. Or binds
 * more loosely than and, and both group left to right. The lexer's position is never reset, so a
 * second Build call on the same instance reads EOF and throws.
 */
using VALMELOR.Logical.BoolExpr.Ast;
using VALMELOR.Logical.BoolExpr.Ast.Nonterminal;

namespace VALMELOR.Logical.BoolExpr
{
    //
    //   expr   ::= term | expr 'or' term
    //   term   ::= factor | term 'and' factor
    //   factor ::= identifier op { identifier | string } 
    //               | identifier inc { identifier | string }
    //               | identifier re { identifier | string }
    //               | '!' factor
    //               | '(' expr ')'
    //
    public class AstBuilder
    {
        public AstBuilder(string exp)
        {
            _exp = exp;
            m_lexer = new Lexer(exp);
        }

        public BooleanExpression Build()
        {
            _Expr();
            return m_root;
        }

        /// <summary>
        /// Returns a fresh lexer over the same text, independent of the one that Build consumes.
        /// </summary>
        public Lexer GetLexer()
        {
            return new Lexer(_exp);
        }


        /// <summary>
        /// Terms joined by or form a left-leaning chain: "a or b or c" becomes Or(Or(a, b), c).
        /// </summary>
        private void _Expr()
        {
            _Term();
            while (m_tok.Type == Lexer.TOKEN.OR)
            {
                Or or = new Or();
                // m_root still holds the finished left side here; _Term then overwrites it with
                // the right side.
                or.Left = m_root;
                _Term();
                or.Right = m_root;
                m_root = or;
            }
        }

        /// <summary>
        /// Each call consumes every and before returning to _Expr, so and binds tighter: "a or b
        /// and c" becomes Or(a, And(b, c)).
        /// </summary>
        private void _Term()
        {
            _Factor();
            while (m_tok.Type == Lexer.TOKEN.AND)
            {
                And and = new And();
                and.Left = m_root;
                _Factor();
                and.Right = m_root;
                m_root = and;
            }
        }

        private void _Factor()
        {
            // The factor reads its own first token, which also steps past the or or and token that
            // the callers' loops stopped on.
            m_tok = m_lexer.NextToken();
            if (m_tok.Type == Lexer.TOKEN.IDENTIFIER)
            {
                var op = m_lexer.NextToken();
                // Any token outside the range EQ to RE, such as a second identifier after the
                // name, is rejected as an operator.
                if (op.Type is < Lexer.TOKEN.EQ or > Lexer.TOKEN.RE)
                {
                    throw new InvalidBoolExprException("Invalid operator: " + op.Value);
                }

                var value = m_lexer.NextToken();
                Ast.Terminal? td = null;
                // Identifiers and quoted strings both become Ast.String, so x = abc and x = "abc"
                // build the same literal.
                if (value.Type == Lexer.TOKEN.STRING || value.Type == Lexer.TOKEN.IDENTIFIER)
                {
                    td = new Ast.String(value.Value);
                }
                else if (value.Type == Lexer.TOKEN.NUMBER)
                {
                    // A digit run too large for a long leaves td null, as do the TRUE and FALSE
                    // tokens accepted below; a leaf with a null Value always evaluates false.
                    try
                    {
                        td = new Ast.Number(long.Parse(value.Value));
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (value.Type is not (Lexer.TOKEN.TRUE or Lexer.TOKEN.FALSE))
                {
                    throw new InvalidBoolExprException("Invalid value: " + value.Value);
                }

                NameOpValue nov = new NameOpValue();
                nov.Name = m_tok.Value;
                nov.Op = op.Value;
                nov.Value = td;
                m_root = nov;
                // The token after the value is read so that the callers can test it for and or or.
                m_tok = m_lexer.NextToken();
            }
            else if (m_tok.Type == Lexer.TOKEN.NOT)
            {
                // The ! operator applies to one factor only: "!a=1 and b=2" becomes And(Not(a=1),
                // b=2).
                Not not = new Not();
                _Factor();
                not.Left = m_root;
                m_root = not;
            }
            else if (m_tok.Type == Lexer.TOKEN.LEFT)
            {
                _Expr();
                // After the inner expression, m_tok holds the token that ended it, normally ')'.
                // The token after that is read so the outer loops can continue.
                m_tok = m_lexer.NextToken();
            }
            else
            {
                // Any other opening token, including EOF for an empty string, throws without a
                // message.
                throw new InvalidBoolExprException();
            }
        }

        private Lexer.Token m_tok;
        private BooleanExpression m_root;
        private string _exp;
        private Lexer m_lexer;
    }

    public class InvalidBoolExprException : Exception
    {
        public InvalidBoolExprException()
        {
        }

        public InvalidBoolExprException(string msg) : base(msg)
        {
        }
    }
}
