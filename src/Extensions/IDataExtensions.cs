/*
 * Reads and changes the IOState flags of an IData. SetSaved replaces all flags with SAVED, while
 * the other setters add or remove a single flag and keep the rest. Each Is method tests a single
 * bit, so several can be true at once.
 */
namespace VALMELOR.Logical.Extensions
{
    public static class IDataExtensions
    {
        public static void SetSaved(this IData entry)
        {
            // Assigning rather than OR-ing clears every other flag in one step, such as NEW,
            // MODIFIED and SAVING.
            entry.IOState = IOState.SAVED;
        }

        public static bool IsSaved(this IData entry)
        {
            return (entry.IOState & IOState.SAVED) != 0;
        }

        public static bool IsNew(this IData entry)
        {
            return (entry.IOState & IOState.NEW) != 0;
        }

        public static void SetSaving(this IData entry)
        {
            entry.IOState |= IOState.SAVING;
        }

        public static void ClearSaving(this IData entry)
        {
            entry.IOState &= ~IOState.SAVING;
        }

        public static bool IsSaving(this IData entry)
        {
            return (entry.IOState & IOState.SAVING) != 0;
        }

        public static bool IsModified(this IData entry)
        {
            return (entry.IOState & IOState.MODIFIED) != 0;
        }


        public static void SetModified(this IData entry)
        {
            entry.IOState |= IOState.MODIFIED;
        }
    }
}
