
namespace DorisLocalDb
{
    /// <summary>
    /// The first member is the default, so an unset status reads as UnProcessed.
    /// </summary>
    public enum ProcessingStatusEnum { UnProcessed, Processing, PartiallyProcessed, Processed }
    public enum OpeningStatusEnum { NoDbOpen, OpeningDb, ImportingIntoDb, DbOpen }
}
