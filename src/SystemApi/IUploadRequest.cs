using System.IO;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// A Request that supports uploading a file (when beginning GetRequestStream).
    /// </summary>
    public interface IUploadRequest : IRequest
    {
        /// <summary>
        /// Sets the content to upload (using multipart/form-data) when doing BeginGetRequestStream.
        /// </summary>
        /// <param name="filename">The name of the file to upload.</param>
        /// <param name="contents">The contents to be uploaded.</param>
        void SetUploadContents(string filename, Stream contents);
    }
}
