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
                _fastprop = new FastPropName(value);
            }
        }

        public string Op { get; set; }

        public Terminal? Value { get; set; }

        /// <summary>
        /// The regex is built once from the literal, ignoring case, and cached for later
        /// evaluations.
        /// </summary>
        private Regex _ValueRegex()
        {
            if (_regex != null) return _regex;
            return _regex = new Regex(Value.Value.ToString(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only IEntry objects can match. Anything else evaluates to false.
        /// </summary>
        public bool Eval(object obj)
        {
            if (Value == null)
                return false;
            if (obj is IEntry entry)
            {
                var v1 = _fastprop.GetValue(entry);
                var comparable = v1 as IComparable;
                // String values are lowercased on both sides, so = and inc compare without regard
                // to case. Enum right-hand sides keep their case for Enum.Parse.
                if (v1 is string vv1)
                    v1 = vv1.ToLower();
                var v2 = Value.Value;
                if (v2 is string vv2 && v1?.GetType().IsEnum != true)
                    v2 = vv2.ToLower();
                switch (Op)
                {
                    case "=":
                    case "==":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) == 0;
                        break;
                    case "!=":
                        if (comparable != null)
                            return _SafeCompare(v1, v2) != 0;
                        break;
                    case "inc": // include, 'like' in sql
                        if (v1 == null)
                            return false;

                        // Byte arrays are compared as lowercase hex with no separators. For
                        // example, {0x0A, 0xFF} becomes "0aff".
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
                    case "re":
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

        private int _SafeCompare(object left, object right)
        {
            if (left is byte[] bb)
            {
                var sb = new StringBuilder(bb.Length * 2);
                foreach (var b in bb)
                {
                    sb.AppendFormat("{0:x2}", b);
                }

                left = sb.ToString();
            }

            var comparable = left as IComparable;
            // Enums support only equality. Any mismatch returns 1, so < and > do not order enum
            // values.
            if (left.GetType().IsEnum)
            {
                if (!left.Equals(Enum.Parse(left.GetType(), right as string ?? "")))
                    return 1;
                return 0;
            }

            if (left is DateTime dtLeft)
            {
                return dtLeft.CompareTo(DateTime.Parse(right as string ?? ""));
            }

            // The Int64 literal is narrowed to the property's own type before comparing. For
            // example, 300 against a byte property is cast to 44.
            switch (Type.GetTypeCode(left.GetType()))
            {
                case TypeCode.Byte:
                    return comparable.CompareTo((byte)(Int64)right);
                case TypeCode.SByte:
                    return comparable.CompareTo((SByte)(Int64)right);
                case TypeCode.UInt16:
                    return comparable.CompareTo((UInt16)(Int64)right);
                case TypeCode.UInt32:
                    return comparable.CompareTo((UInt32)(Int64)right);
                case TypeCode.UInt64:
                    return comparable.CompareTo((UInt64)(Int64)right);
                case TypeCode.Int16:
                    return comparable.CompareTo((Int16)(Int64)right);
                case TypeCode.Int32:
                    return comparable.CompareTo((Int32)(Int64)right);
                case TypeCode.Int64:
                    return comparable.CompareTo((Int64)right);
                case TypeCode.Double:
                    return comparable.CompareTo((double)(Int64)right);
                case TypeCode.Single:
                    return comparable.CompareTo((Single)(Int64)right);
                case TypeCode.Boolean:
                    // Convert.ToBoolean on an Int64 treats any nonzero value as true.
                    return comparable.CompareTo(Convert.ToBoolean(right));
                default:
                    return comparable.CompareTo(right);
            }
        }

        private string _name;
        private FastPropName? _fastprop;
        private Regex? _regex;
    }
}
