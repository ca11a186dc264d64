/*
 * Names three upload outcomes: still running, finished, or failed.
 */
namespace LorsaRex
{
    public enum UploadState
    {
        Uploading,
        Done,
        Failed
    }
}
