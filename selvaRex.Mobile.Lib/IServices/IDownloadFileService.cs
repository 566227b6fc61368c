/*
 * Contract for downloading a file by URL as bytes, as a string, or deserialized into an object.
 * Callers can add progress reporting and cancellation.
 */
using System;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.IServices
{
    public interface IDownloadFileService
    {
        Task<byte[]> DownloadFileAsBytesAsync(string fileUrl, IProgress<double> progress, CancellationToken token);
        Task<byte[]> DownloadFileAsBytesAsync(string fileUrl, CancellationToken token);
        Task<string> DownloadFileAsync(string fileUrl, IProgress<double> progress, CancellationToken token);
        Task<string> DownloadFileAsync(string fileUrl, CancellationToken token);
        /// <summary>
        /// T must be a class with a parameterless constructor. retryIfForbidden defaults to true,
        /// and the result may be null.
        /// </summary>
        Task<T?> DownloadFileAsObjectAsync<T>(string fileUrl, CancellationToken token = default, bool retryIfForbidden = true) where T : class, new();
        Task<object?> DownloadFileAsObjectAsync(string fileUrl, Type objectType, CancellationToken token, bool retryIfForbidden = true);
    }
}
