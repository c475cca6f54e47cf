/*
 * Decides whether a record subtree holds any leaf. A non-folder record is a leaf itself, a folder
 * is searched depth-first, and any child that is not a Record counts as a leaf at once.
 */
namespace VALMELOR.Logical.Extensions
{
    public static class IRecordExtensions
    {
        public static bool HasRecordLeaf(this IRecord rec)
        {
            if (!rec.IsFolder) // is leaf
                return true;
            foreach (var c in rec.Children)
            {
                if (c is Record r)
                {
                    if (r.HasRecordLeaf())
                        return true;
                }
                else
                    return true;
            }

            // An empty folder, or one holding only Record folders without leaves, gives false.
            return false;
        }
    }
}
