/*
 * Defines result codes for one download and the callback signature that reports them.
 */
namespace mmo
{
    public enum DownErrCode
    {
        Invalid = -1,
        OK = 0,
        BeginAsyncFail = 1,
        CancelOrError = 2,
    }

    public delegate void DownloadResultHandler(DownloadInfo info);
}
