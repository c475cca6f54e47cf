/*
 * Base for tasks that move bytes. Setting BytesTransferred also derives a transfer rate into
 * BytesPerSecond, sampled against a stored baseline at most once per second. Every property raises
 * a change notification only when its value really changes.
 */
namespace VALMELOR.Logical
{
    /// <summary> 对Byte的IO的任务的基类 </summary>
    public abstract class BytesIOTask : Task
    {
        private double _bytesPerSecond;
        private UInt64 _bytesTransferred;
        private DateTime? _lastTimeByteTransferChanged;
        private UInt64 _lastTimeBytesTransferred;
        private ulong _totalIoBytes;
        private string? _targetName;

        public double BytesPerSecond
        {
            get => _bytesPerSecond;
            set
            {
                if (_bytesPerSecond != value)
                {
                    _bytesPerSecond = value;
                    OnPropertyChanged(nameof(BytesPerSecond));
                }
            }
        }

        public UInt64 BytesTransferred
        {
            get => _bytesTransferred;
            set
            {
                if (_bytesTransferred != value)
                {
                    // The first change only records the baseline time and count, so no rate exists
                    // until a later change arrives.
                    if (_lastTimeByteTransferChanged == null)
                    {
                        _lastTimeByteTransferChanged = DateTime.Now;
                        _lastTimeBytesTransferred = value;
                    }
                    else
                    {
                        var now = DateTime.Now;
                        var timespan = now - _lastTimeByteTransferChanged.Value;
                        // Changes within a second of the baseline update the count but leave the
                        // previous rate in place. Example: a baseline of 1,000,000 bytes, then
                        // 5,000,000 bytes 2 s later, gives 4,000,000 * 1000 / 2000 = 2,000,000
                        // bytes per second and sets a new baseline.
                        if (timespan.TotalSeconds > 1)
                        {
                            var byteio = value - _lastTimeBytesTransferred;
                            BytesPerSecond = byteio * 1000.0 / timespan.TotalMilliseconds;
                            _lastTimeByteTransferChanged = DateTime.Now;
                            _lastTimeBytesTransferred = value;
                        }
                    }
                    _bytesTransferred = value;
                    OnPropertyChanged(nameof(BytesTransferred));
                }
            }
        }

        public UInt64 TotalIOBytes
        {
            get => _totalIoBytes;
            set
            {
                if (value != _totalIoBytes)
                {
                    _totalIoBytes = value;
                    OnPropertyChanged(nameof(TotalIOBytes));
                }
            }
        }
        public string? TargetName
        {
            get => _targetName;
            set
            {
                if (value != _targetName)
                {
                    _targetName = value;
                    OnPropertyChanged(nameof(TargetName));
                }
            }
        }
    }
}
