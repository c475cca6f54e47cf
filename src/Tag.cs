/*
 * Record that also carries a template tag ID and a target entry. It redeclares the
 * source-location, length and deletion overrides only to mark them HiddenOnUI.
 */
using VALMELOR.Foundation.Attributes;
namespace VALMELOR.Logical
{
    public class Tag : Record
    {
        [HiddenOnUI]
        public int TemplateTagID { get; set; }

        [HiddenOnUI]
        public IEntry? TargetEntry { get; set; }
        [HiddenOnUI]
        public override IFileItem? SrcFile { get; set; }
        [HiddenOnUI]
        public override ulong PosInSrc { get; set; }
        [HiddenOnUI]
        public override ulong SizeInSrc { get; set; }
        [HiddenOnUI]
        public override ulong ItemPhysicalLength { get; set; }
        [HiddenOnUI]
        public override ulong ItemLength { get; set; }
        [HiddenOnUI]
        public override DELETE_STATUS Deleted { get; set; }
    }
}
