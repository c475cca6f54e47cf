/*
 * Minimal IData with an IdGen-issued ID and an IOState that starts as NEW.
 */
namespace VALMELOR.Logical
{
    public class StorageEntry : IData
    {
        /// <inheritdoc />
        public int ID { get; set; } = IdGen.NextID();
        /// <inheritdoc />
        public IOState IOState { get; set; } = IOState.NEW;
    }
}
