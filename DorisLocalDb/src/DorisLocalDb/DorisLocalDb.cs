
namespace DorisLocalDb
{
    /// <summary>
    /// The first member is the default, so an unset status reads as UnProcessed. Changed and
    /// Imported are the certificate view's states, after the others.
    /// </summary>
    public enum ProcessingStatusEnum { UnProcessed, Processing, PartiallyProcessed, Processed, Changed, Imported }
    public enum OpeningStatusEnum { NoDbOpen, OpeningDb, ImportingIntoDb, DbOpen }
}
