/*
 * Exposes a three-state check value (unchecked, checked, gray) together with a second setter
 * variant.
 */
namespace VALMELOR.Logical;

public interface ICheckable
{
    ENTRY_SELECT_STATE CheckState { get; set; }
    void SetCheckStateOnly(ENTRY_SELECT_STATE stat);
}
