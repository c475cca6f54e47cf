using VALMELOR.Foundation.MVVM;
using VALMELOR.Logical.Native;

namespace VALMELOR.Logical
{
    /// <summary>
    /// A native progress-and-cancel object handed to long engine calls (mount, decompress); Pos64
    /// is the managed progress, 0 to 100, that tasks listen to.
    /// </summary>
    public class ProgressWithCancel : ObservableModel, IDisposable
    {
        private long _pos64;
        private bool _disposed;

        public IntPtr Handle { get; private set; } = SafeLogical.SaProgressWithCancelCreate();

        public bool IsCancelled
        {
            get => SafeLogical.SaProgressWithCancelIsCancelled(Handle);
            set => SafeLogical.SaProgressWithCancelSetIsCancelled(Handle, value);
        }

        public long Pos64
        {
            get => _pos64;
            set
            {
                if (_pos64 != value)
                {
                    _pos64 = value;
                    OnPropertyChanged(nameof(Pos64));
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            SafeLogical.SaProgressWithCancelDestroy(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
