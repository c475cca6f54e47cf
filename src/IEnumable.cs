/*
 * Exposes an on/off enumeration flag plus a second setter variant.
 */
namespace VALMELOR.Logical {
    public interface IEnumable {
        bool IsEnumOn { get; set; }
        void SetEnumOnly(bool isEnumOn);
    }
}
