using QuadaFen.Consts;

namespace QuadaFen.ViewModels
{
    /// <summary>
    /// Result codes of an e-book download: 1 on success, otherwise the e-book error code the
    /// server answered with.
    /// </summary>
    public enum eBookIndetify
    {
        eBookDownloadSuccess = 1,
        NoEBookCheckingModelPDF = DcpErrorCode.EBOOKFileNotExist,
        EBookFileIsCreating = DcpErrorCode.EBOOKFileIsCreatingNow,
        EBookDownloadFailed = DcpErrorCode.EBOOKFileDownloadFailed
    }
}
