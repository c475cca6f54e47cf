namespace VALMELOR.Logical;

/// <summary>
/// A list of entries.
/// </summary>
public class EntryList<T> : List<T> where T : IEntry
{
}
