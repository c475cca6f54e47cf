/*
 * Concrete entry with a name, check state, source location and lengths. Its CheckState and Name
 * setters mark the entry modified through the SetModified extension. IconKey and HasLeaf are
 * computed on each read from AppName, Name, IsFolder and Children. IconKey prefers AppName, then
 * Name, then the word Default after the type's full name, so a Record with an empty AppName and
 * Name set to Logs gives VALMELOR.Logical.Record/Logs.
 */
using Newtonsoft.Json;
using VALMELOR.Foundation.Attributes;
using VALMELOR.Foundation.IO;
using VALMELOR.Logical.Attributes;
using VALMELOR.Logical.Extensions;

namespace VALMELOR.Logical
{
    /// <summary> 表示一条记录 </summary>
    public class Record : AbstractEntry, IRecord
    {
        private ENTRY_SELECT_STATE _state;

        private string _name;

        /// <inheritdoc />
        [HiddenOnUI]
        public override int ID { get; set; } = IdGen.NextID();

        public Record()
        {
            // Records default to leaves; TemplateTag sets this to true in its own constructor.
            IsFolder = false;
        }
        [IOIgnore, HiddenOnUI]
        public override bool IsExpandable => IsFolder;

        /// <inheritdoc />
        [PropOrder(1999)]
        public override ENTRY_SELECT_STATE CheckState
        {
            get => _state;
            set
            {
                // Only a real change notifies and marks the entry modified. SetCheckStateOnly
                // writes the field and marks it modified without raising a change notification.
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(CheckState));
                    //调用IDataExtension的设置当前项状态为已变更，以便直接保存到文件
                    this.SetModified();
                }
            }
        }
        /// <inheritdoc />
        public override void SetCheckStateOnly(ENTRY_SELECT_STATE stat)
        {
            _state = stat;
            this.SetModified();
        }
        [PropOrder(-1)]
        [FrozenOnUI]
        public override string Name
        {
            get => _name;
            set
            {
                // Unlike CheckState, this setter marks the entry modified and notifies even when
                // the value is unchanged.
                _name = value;
                this.SetModified();
                OnPropertyChanged(nameof(Name));
            }
        }
        [IOIgnore, HiddenOnUI]
        public ENTRYTYPE EntryType { get; set; }
        /// <inheritdoc />
        public override int Read(ulong offset, byte[]? buf, int len) => 0;

        /// <inheritdoc />
        public override unsafe int Read(ulong offset, byte* buf, int len) => 0;

        /// <inheritdoc />
        [PropOrder(1), HiddenOnUI]
        public virtual string? AppName { get; set; }

        /// <inheritdoc />
        [PropOrder(2)]
        public virtual IFileItem? SrcFile { get; set; }

        /// <inheritdoc />
        [PropOrder(3), HiddenOnUI]
        public virtual ulong PosInSrc { get; set; }

        /// <inheritdoc />
        [PropOrder(4), HiddenOnUI]
        public virtual ulong SizeInSrc { get; set; }

        /// <inheritdoc />
        [HiddenOnUI]
        public virtual string? ClassTypeCode { get; set; }

        /// <inheritdoc />
        [HiddenOnUI]
        public virtual bool IsDeviceFolder { get; set; }

        /// <inheritdoc />
        [HiddenOnUI, InByteUnit]
        public virtual ulong ItemPhysicalLength { get; set; }
        /// <inheritdoc />
        [HiddenOnUI, InByteUnit]
        public override ulong ItemLength { get; set; }
        /// <inheritdoc />
        [PropOrder(5), HiddenOnUI]
        public bool IsFolder { get; set; }

        /// <inheritdoc />
        [PropOrder(6)]
        public override DELETE_STATUS Deleted { get; set; }

        /// <inheritdoc />
        [IOIgnore, HiddenOnUI]
        public override string IconKey => !string.IsNullOrEmpty(AppName)
                    ? GetType().FullName + "/" + AppName
                    : !string.IsNullOrEmpty(Name)
                        ? GetType().FullName + "/" + Name
                        : GetType().FullName + "/" + "Default";
        /// <inheritdoc />
        [IOIgnore, HiddenOnUI]
        public bool HasLeaf
        {
            // A non-folder counts as its own leaf. A folder searches depth first and stops at the
            // first non-folder IRecord among its descendants. Children that are not IRecord are
            // skipped, so an empty folder, or one holding only empty folders, yields false.
            get
            {
                if (!IsFolder)
                    return true;
                foreach (var item in Children)
                {
                    if (item is IRecord record)
                    {
                        if (!record.IsFolder) return true;
                        else
                        {
                            if (record.HasLeaf) return true;
                            else continue;
                        }
                    }
                }
                return false;
            }
        }
    }
}
