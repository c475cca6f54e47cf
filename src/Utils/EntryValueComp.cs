/*
 * Equality comparer for entry values that compares byte arrays by content and everything else
 * through Equals.
 */
namespace VALMELOR.Logical.Utils
{
    internal class EntryValueComp : IEqualityComparer<object>
    {
        public new bool Equals(object? x, object? y)
        {
            if (x is byte[] ba1 && y is byte[] ba2)
            {
                if (ba1.Length != ba2.Length) return false;
                return ba1.SequenceEqual(ba2);
            }
            // Mixed pairs and pairs without arrays defer to the Equals of the first non-null
            // operand.
            if (x != null) return x.Equals(y);
            if (y != null) return y.Equals(x);
            // Two nulls are equal.
            return true;
        }

        public int GetHashCode(object obj)
        {
            if (obj is byte[] ba)
            {
                int hash = 0;
                foreach (var item in ba)
                {
                    // Wraps on overflow in the default unchecked context. Example: {1, 2} gives
                    // (0*131+1)*131+2 = 133, and equal contents always give equal hashes.
                    hash = hash * 131 + item;
                }
                return hash;
            }
            return obj.GetHashCode();
        }
    }
}
