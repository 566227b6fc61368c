#if NET5_0_OR_GREATER
global using HttpClientHandlerType = System.Net.Http.SocketsHttpHandler;
#else
global using HttpClientHandlerType = System.Net.Http.HttpClientHandler;
#endif
using System.Net;
using System.Text.Json;

namespace selvaRex.Mobile.Lib.Services;

public class FileDownloadService : IDownloadFileService
{
    const int bufferSize = 524_288; // 512 KBytes

    static readonly HttpClient Client =
        new(new HttpClientHandlerType()
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        });

    public async Task<byte[]> DownloadFileAsBytesAsync(string fileUrl, IProgress<double> progress, CancellationToken token)
    {
        try
        {
            HttpClient client = Client;

            HttpResponseMessage response =
                        await client.GetAsync($"{fileUrl}?v={Random.Shared.Next(9999)}",
                                              HttpCompletionOption.ResponseHeadersRead,
                                              token);

            response.EnsureSuccessStatusCode();

            long totalData = response.Content.Headers.ContentLength ?? -1;

            using var ms = new MemoryStream(bufferSize);
            using Stream stream = await response.Content.ReadAsStreamAsync(token);

            long totalRead = 0;
            byte[] buffer = new byte[bufferSize];
            bool isMoreDataToRead = true;

            do
            {
                token.ThrowIfCancellationRequested();

                int read = await stream.ReadAsync(buffer, token);

                if (read == 0) isMoreDataToRead = false;
                else
                {
                    await ms.WriteAsync(buffer.AsMemory(0, read), token);

                    totalRead += read;

                    if (totalData > 0) progress?.Report((totalRead * 1d) / (totalData * 1d));
                }
            } while (isMoreDataToRead);

            return ms.ToArray();
        }
        catch (Exception)
        {
        }

        return Array.Empty<byte>();
    }

    public async Task<string> DownloadFileAsync(string fileUrl, IProgress<double> progress,
                                                CancellationToken token)
    {
        string filePath = null;

        try
        {
            HttpClient client = Client;

            HttpResponseMessage response =
                        await client.GetAsync($"{fileUrl}?v={Random.Shared.Next(9999)}",
                                              HttpCompletionOption.ResponseHeadersRead,
                                              token);

            response.EnsureSuccessStatusCode();

            long totalData = response.Content.Headers.ContentLength ?? -1;

            filePath = Path.GetTempFileName();

            using FileStream fileStream = new(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, bufferSize);
            using Stream stream = await response.Content.ReadAsStreamAsync(token);

            long totalRead = 0;
            byte[] buffer = new byte[bufferSize];
            bool isMoreDataToRead = true;

            do
            {
                token.ThrowIfCancellationRequested();

                int read = await stream.ReadAsync(buffer, token);

                if (read == 0) isMoreDataToRead = false;
                else
                {
                    await fileStream.WriteAsync(buffer, 0, read);

                    totalRead += read;

                    if (totalData > 0) progress?.Report((totalRead * 1d) / (totalData * 1d));
                }
            } while (isMoreDataToRead);

            return filePath;
        }
        catch (Exception)
        {
            if (filePath is not null) File.Delete(filePath);
            return null;
        }
    }

    public async Task<T> DownloadFileAsObjectAsync<T>(string fileUrl, CancellationToken token, bool retryIfForbidden = true) where T : class, new()
    {
        try
        {
            return await DownloadFileAsObjectAsync(fileUrl, typeof(T), token, retryIfForbidden) as T;
        }
        catch (Exception)
        {
            
        }

        return null;
    }

    public async Task<byte[]> DownloadFileAsBytesAsync(string fileUrl, CancellationToken token)
    {
        return await DownloadFileAsBytesAsync(fileUrl, null, token);
    }

    public async Task<string> DownloadFileAsync(string fileUrl, CancellationToken token)
    {
        return await DownloadFileAsync(fileUrl, null, token);
    }

    public async Task<object> DownloadFileAsObjectAsync(string fileUrl, Type objectType, CancellationToken token, bool retryIfForbidden = true)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(fileUrl)) return null;

            if (token.IsCancellationRequested) return null;

            var url = $"{fileUrl}?v={Random.Shared.Next(9999)}";

            using (var response = await Client.GetAsync(url,
                                                        HttpCompletionOption.ResponseHeadersRead,
                                                        token))
            {
                if (token.IsCancellationRequested) return null;

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        if (response.Content.Headers.ContentLength == 0)
                        {
                            Debugger.Break();
                            return null;
                        }

                        if (response.Content is null)
                            return null;

                        using (var stream = await response.Content.ReadAsStreamAsync(token)
                                                                   .ConfigureAwait(false))
                        {
                            if (token.IsCancellationRequested) return null;

                            if (stream is null)
                            {
                                Debugger.Break();
                                return null;
                            }

                            using (var memoryStream = new MemoryStream())
                            {
                                await stream.CopyToAsync(memoryStream, token)
                                            .ConfigureAwait(false);
                                if (memoryStream.Length == 0)
                                {
                                    Debugger.Break();
                                    return null;
                                }

                                memoryStream.Position = 0;

                                return await JsonSerializer.DeserializeAsync(memoryStream,
                                                                             objectType,
                                                                             JsonSerializerOptions.Default,
                                                                             token);
                            }
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    if (!retryIfForbidden) return null;

                    await Task.Delay(1000, token);

                    return await DownloadFileAsObjectAsync(fileUrl, objectType, token, false);
                }

                return null;
            }
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            return null;
        }
    }
}
