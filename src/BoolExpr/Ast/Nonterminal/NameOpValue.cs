/*
 * Evaluates one comparison leaf. It reads the property named by Name from an IEntry through a
 * cached FastPropName accessor, then tests it against the literal in Value using the operator in
 * Op. Strings on both sides are lower-cased first, so text comparisons ignore case, but the
 * literal keeps its case when the property is an enum. Ordering and equality operators go through
 * _SafeCompare, which turns byte arrays into hex text and widens integers. The inc operator tests
 * for a substring, and re tests a case-insensitive regex that is built once and cached. An object
 * that is not an IEntry, a null Value and an unknown operator all yield false.
 */
using System.Text;
using System.Text.RegularExpressions;
using VALMELOR.Foundation;
using VALMELOR.Foundation.Extensions;
using VALMELOR.Foundation.Reflect;
using VALMELOR.Logical.BoolExpr;

namespace VALMELOR.Logical.BoolExpr.Ast.Nonterminal
{
    public class NameOpValue : BooleanExpression
    {
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // The accessor is rebuilt whenever Name is assigned, so it always reads the
                // property currently named.
                _fastprop = new FastPropName(value);
            }
        }

        public string Op { get; set; }

        public Terminal? Value { get; set; }

        /// <summary>
        /// The pattern is built from the literal's original, not lower-cased, text on the first
        /// call and is reused by every later call.
        /// </summary>
        private Regex _ValueRegex()
        {
            if (_regex != null) return _regex;
            return _regex = new Regex(Value.Value.ToString(), RegexOptions.IgnoreCase);
        }

        public bool Eval(object obj)
        {
            if (Value == null)
                return false;
            if (obj is IEntry entry)
            {
                var v1 = _fastprop.GetValue(entry);
                // Only a value that implements IComparable takes part in the equality and ordering
                // operators; a null value and a byte array fall through to false.
                var comparable = v1 as IComparable;
                if (v1 is string vv1)
                    v1 = vv1.ToLower();
                var v2 = Value.Value;
                // The literal keeps its case for an enum property, because Enum.TryParse in
                // _SafeCompare matches member names case-sensitively.
                if (v2 is string vv2 && v1?.GetType().IsEnum != true)
                    v2 = vv2.ToLower();
                switch (Op)
                {
                    case "=":
                    case "==":
                        // For example, an Int32 property holding 5 against the literal 5 is
                        // widened to Int64 in _SafeCompare, gives 0, and so = holds.
                        if (comparable != null)
                            return _SafeCompare(v1, v2) == 0;
                        break;
                    case "!=":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) != 0;
                        break;
                    // Substring test; when the property is text both sides are lower-cased, so the
                    // test ignores case. A byte array is matched as lowercase hex, e.g. {0x0A,
                    // 0xFF} becomes "0aff", which the lower-cased literal "0AFF" finds.
                    case "inc": // include, 'like' in sql
                        if (v1 == null)
                            return false;

                        if (v1 is byte[] bb)
                        {
                            var sb = new StringBuilder(bb.Length * 2);
                            foreach (var b in bb)
                            {
                                sb.AppendFormat("{0:x2}", b);
                            }

                            return (sb.ToString().IndexOf(v2.ToString()) != -1);
                        }

                        return (v1.ToString().IndexOf(v2.ToString()) != -1);
                    // The regex runs against the value's text, or against the lowercase hex of a
                    // byte array; a null value gives false before the pattern is built.
                    case "re":
                        if (v1 == null)
                            return false;
                        if (v1 is byte[] bb1)
                        {
                            var sb = new StringBuilder(bb1.Length * 2);
                            foreach (var b in bb1)
                            {
                                sb.AppendFormat("{0:x2}", b);
                            }

                            return _ValueRegex().IsMatch(sb.ToString());
                        }

                        return _ValueRegex().IsMatch(v1.ToString());
                    case ">":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) > 0;
                        break;
                    case ">=":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) >= 0;
                        break;
                    case "<":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) < 0;
                        break;
                    case "<=":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) <= 0;
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Null where the literal is of a kind the value cannot be compared with, so only != holds.
        /// </summary>
        private int? _SafeCompare(object left, object right)
        {
            // A byte array becomes two lowercase hex digits per byte, so it compares as text.
            if (left is byte[] bb)
            {
                var sb = new StringBuilder(bb.Length * 2);
                foreach (var b in bb)
                {
                    sb.AppendFormat("{0:x2}", b);
                }

                left = sb.ToString();
            }

            // A number is compared with a string value as its text.
            if (left is string && right is Int64)
                right = right.ToString();
            var comparable = left as IComparable;
            // Enums support only equality. Any other name returns 1, so < and > do not order enum
            // values.
            if (left.GetType().IsEnum)
            {
                // A number literal gives null here, because right as string is null; enum values
                // can only be matched by member name.
                if (!Enum.TryParse(left.GetType(), right as string, out var named))
                    return null;
                if (!left.Equals(named))
                    return 1;
                return 0;
            }

            // A date takes only text that DateTime.TryParse can read under the current culture; a
            // number literal gives null.
            if (left is DateTime dtLeft)
            {
                if (!DateTime.TryParse(right as string, out var dtRight))
                    return null;
                return dtLeft.CompareTo(dtRight);
            }

            // Any other value takes a literal of its own kind: a number for a number, text for
            // text.
            if (right is string && left is not (string or bool))
                return null;
            // Smaller integer values are widened to the Int64 literal, so 300 stays above every
            // byte, and a negative literal stays below every UInt64.
            switch (Type.GetTypeCode(left.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    // Text literals have already returned null above, so right is an Int64 here.
                    // For example, a byte 200 against the literal 300 gives 200.CompareTo(300),
                    // which is -1.
                    return Convert.ToInt64(left).CompareTo((Int64)right);
                case TypeCode.UInt64:
                    // A negative literal is below every UInt64, so the method returns 1 rather
                    // than cast; casting -1 would wrap it to 18446744073709551615.
                    return (Int64)right < 0 ? 1 : comparable.CompareTo((UInt64)(Int64)right);
                case TypeCode.Double:
                    // The literal is converted to the value's own floating type, because
                    // Double.CompareTo and Single.CompareTo on an object argument need exactly
                    // that type.
                    return comparable.CompareTo((double)(Int64)right);
                case TypeCode.Single:
                    return comparable.CompareTo((Single)(Int64)right);
                // Convert.ToBoolean reads the text "true" or "false" and treats any nonzero number
                // as true, so the literal 2 equals true; other text throws FormatException.
                case TypeCode.Boolean:
                    return comparable.CompareTo(Convert.ToBoolean(right));
                default:
                    // Strings and any remaining kinds compare only when the literal has exactly
                    // the same type, using their own CompareTo; any other mismatch gives null.
                    return right.GetType() == left.GetType() ? comparable.CompareTo(right) : null;
            }
        }

        private string _name;
        /// <summary>
        /// This stays null until Name is first assigned, so Name must be set before Eval runs.
        /// </summary>
        private FastPropName? _fastprop;
        private Regex? _regex;
    }
}
