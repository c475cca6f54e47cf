/*
 * Splits a filter string into tokens on demand. Each NextToken call skips whitespace and then
 * reads one of the following: an identifier or keyword, a digit run, a bracket, a comparison
 * operator, or a double-quoted string. Any other run of characters up to the next space also comes
 * back as a string. The position m_nPos is the only state, so tokens come strictly in order and
 * cannot be pushed back. Keywords match only as whole lowercase words. Once the text is used up,
 * every call returns EOF with offset -1.
 */
using System.Text;

namespace VALMELOR.Logical.BoolExpr
{
    public class Lexer
    {
        public Lexer(string exp)
        {
            m_exp = exp;
            m_nPos = 0;
        }

        private static bool isNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// A letter or underscore starts an identifier; digits are allowed only when isNumberValid
        /// is true, which is how characters after the first are tested.
        /// </summary>
        private static bool isIdentifier(char c, bool isNumberValid = false)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || (isNumberValid && isNumber(c));
        }

        private static bool isws(char c)
        {
            return c == ' ' || c == '\r' || c == '\n' || c == '\t' || c == '\v' || c == '\f';
        }

        /// <summary>
        /// EQ through RE form the operator range that AstBuilder checks, so any new operator has to
        /// stay inside that range.
        /// </summary>
        public enum TOKEN : int
        {
            EOF = -1,
            NONE = 0,
            OR = 1,
            AND = 2,
            NOT = 3,
            TRUE = 4,
            FALSE = 5,
            LEFT = 6,
            RIGHT = 7,
            IDENTIFIER = 8,
            STRING = 9,
            NUMBER = 10,
            EQ = 11, // = 
            NEQ = 12, // != 
            GT = 13, // >
            LT = 14, // < 
            GE = 15, // >=
            LE = 16, // <= 
            INC = 17, // include
            RE = 18,  // regex
        }

        public class Token
        {
            public Token(TOKEN type, string value, int offset)
            {
                Type = type;
                Value = value;
                Offset = offset;
            }

            public TOKEN Type { get; set; }

            public string Value { get; set; }

            public int Offset { get; set; }
        }


        public Token NextToken()
        {
            eatws();
            if (eof()) return new Token(TOKEN.EOF, "", -1);
            var cc = advance();
            // An identifier starts with an ASCII letter or underscore and continues through
            // letters, digits and underscores, so "size2>" yields the identifier size2.
            if (isIdentifier(cc))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(cc);
                while (!eof())
                {
                    var b = cur();
                    if (isIdentifier(b, true))
                        sb.Append(advance());
                    else
                        break;
                }

                string s = sb.ToString();
                // Keywords are compared only after the whole word is read, so "android" stays an
                // identifier and "AND" is not a keyword. The offset points at the word's start.
                if (s == "inc")
                    return new Token(TOKEN.INC, "inc", m_nPos - 3);
                if (s == "re")
                    return new Token(TOKEN.RE, "re", m_nPos - 2);

                if (s == "and")
                    return new Token(TOKEN.AND, "and", m_nPos - 3);
                if (s == "or")
                    return new Token(TOKEN.OR, "or", m_nPos - 2);

                return new Token(TOKEN.IDENTIFIER, s, m_nPos - s.Length);
            }

            // Only unsigned digit runs are numbers. A leading '-' falls through to the final
            // branch, so "-5" comes back as STRING text.
            if (isNumber(cc))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(cc);
                while (!eof())
                {
                    var b = cur();
                    if (isNumber(b))
                        sb.Append(advance());
                    else
                        break;
                }

                string s = sb.ToString();
                return new Token(TOKEN.NUMBER, s, m_nPos - (s.Length));
            }

            if (cc == '(')
                return new Token(TOKEN.LEFT, "(", m_nPos);
            if (cc == ')')
                return new Token(TOKEN.RIGHT, ")", m_nPos);
            if (cc == '!')
            {
                // advance has already moved past '!', so lookahead(1) reads the character right
                // after it.
                if (lookahead(1) == '=')
                {
                    advance();
                    return new Token(TOKEN.NEQ, "!=", m_nPos - 2);
                }

                return new Token(TOKEN.NOT, "!", m_nPos - 1);
            }

            // '=' alone is EQ; no two-character equality token is produced here.
            if (cc == '=')
                return new Token(TOKEN.EQ, "=", m_nPos - 1);
            if (cc == '>')
            {
                if (lookahead(1) == '=')
                {
                    advance();
                    return new Token(TOKEN.GE, ">=", m_nPos - 2);
                }

                return new Token(TOKEN.GT, ">", m_nPos - 1);
            }

            if (cc == '<')
            {
                if (lookahead(1) == '=')
                {
                    advance();
                    return new Token(TOKEN.LE, "<=", m_nPos - 2);
                }

                return new Token(TOKEN.LT, "<", m_nPos - 1);
            }

            // double quote
            if (cc == '\"')
            {
                // Reads up to the closing quote. \" becomes a literal quote, any other backslash
                // is kept, and an unclosed string runs to the end of the text; "a\"b" yields a"b.
                StringBuilder sb = new StringBuilder();
                while (!eof())
                {
                    var b = advance();
                    if (b == '\"')
                        break;
                    if (b == '\\')
                    {
                        if (!eof() && cur() == '\"')
                        {
                            sb.Append('\"');
                            advance();
                            continue;
                        }
                    }

                    sb.Append(b);
                }

                string s = sb.ToString();
                return new Token(TOKEN.STRING, s, m_nPos - s.Length);
            }
            else
            {
                // Any other character starts a bare string that ends only at a space, which is
                // consumed. Tabs, brackets and operator characters inside the run become part of
                // the string.
                StringBuilder sb = new StringBuilder();
                sb.Append(cc);
                while (!eof())
                {
                    var b = advance();
                    if (b == ' ')
                        break;
                    sb.Append(b);
                }

                string s = sb.ToString();
                return new Token(TOKEN.STRING, s, m_nPos - s.Length);
            }
        }

        private void eatws()
        {
            while (!eof() && isws(cur()))
                advance();
        }

        /// <summary>
        /// Returns '\0' at the end of the text instead of throwing, and moves m_nPos only when a
        /// character is actually read.
        /// </summary>
        private char advance()
        {
            return eof() ? '\0' : m_exp[m_nPos++];
        }

        /// <summary>
        /// Returns the next unread character, m_exp[m_nPos], or '\0' when m_nPos + step - 1 falls
        /// outside the text; callers pass 1, which makes this a plain end-of-text check.
        /// </summary>
        private char lookahead(int step)
        {
            if ((m_nPos + step - 1) >= m_exp.Length
                || m_nPos - 1 + step < 0)
            {
                return '\0';
            }

            return m_exp[m_nPos];
        }

        /// <summary>
        /// There is no bounds check here; every caller tests eof first.
        /// </summary>
        private char cur()
        {
            return m_exp[m_nPos];
        }

        private bool eof()
        {
            return m_nPos < 0 || m_nPos >= m_exp.Length;
        }

        private readonly string m_exp = "";
        /// <summary>
        /// m_nPos is the index of the next unread character; the constructor sets it to 0.
        /// </summary>
        private int m_nPos = -1;
    }
    // expr   ::= term | expr 'or' term
    // term   ::= factor | term 'and' factor
    // factor ::= identifier op { identifier | string }
    //             | identifier inc { identifier | string }
    //             | identifier re { identifier | string }
    //             | '!' factor
    //             | '(' expr ')' 
}
