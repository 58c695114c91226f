namespace SATDataCollectionMgr
{
    /// <summary>
    /// Result of a DataFileIO read.
    /// </summary>
    public enum FILEIO_VAL
    {
        FILEIO_READ_SUCCESS,
        FILEIO_READ_FAIL,
        FILEIO_READ_CANCEL,
    }
}
