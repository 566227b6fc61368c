/*
 * Wraps HttpClient calls so each POST, GET and PUT returns a Response or Response<T> instead of
 * throwing. Successful replies are deserialized with one shared set of options. A non-success POST
 * or PUT yields the server's reply text as the error, while any exception, including a non-success
 * GET, yields the exception message. The object overload of TryPutAsync serializes its argument
 * and then delegates to the string overload.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text;

namespace selvaRex.Mobile.Lib.Services;

internal static class HttpServicesExtensions
{
    /// <summary>
    /// Used for every deserialization here: public fields are filled as well as properties, and a
    /// JSON key such as "userid" still binds to a member named UserId.
    /// </summary>
    private static JsonSerializerOptions defaultSerializerSettings = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        IgnoreReadOnlyFields = false,
    };    
    /// <summary>
    /// Reads the whole content as a stream and deserializes it with the shared options; failures
    /// propagate to the calling Try method, which turns them into an error result.
    /// </summary>
    private static async Task<T> ReadAsAsync<T>(this HttpContent content, CancellationToken cancellationToken = default)
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(await content.ReadAsStreamAsync(cancellationToken), defaultSerializerSettings, cancellationToken);
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    /// <summary>
    /// The request body is serialized with PostAsJsonAsync's own defaults, not the shared options;
    /// only the reply is read with those. A 2xx status deserializes the reply into TResponse, and
    /// any other status returns the reply text as the error.
    /// </summary>
    public static async Task<Response<TResponse>> TryPostAsync<TRequest, TResponse>(this HttpClient httpClient, string requestUri,
                                                                                     TRequest value, CancellationToken cancellationToken = default) 
    {
        try
        {
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri, value, cancellationToken);
            if (response.IsSuccessStatusCode)
                return Response<TResponse>.OkResult(await response.Content.ReadAsAsync<TResponse>());
            return Response<TResponse>.ErrorResult(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            return Response<TResponse>.ErrorResult(ex.Message);
        }        
    }

    public static async Task<Response> TryPostAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        try
        {
            // Sends a POST with no body; only the status code decides success, and a successful
            // reply body is ignored.
            HttpResponseMessage response = await httpClient.PostAsync(requestUri, null, cancellationToken);
            if (response.IsSuccessStatusCode)
                return Response.OkResult();
            return Response.ErrorResult(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }
    
    public static async Task<Response> TryPostAsync<TRequest>(this HttpClient httpClient, string requestUri, TRequest value, CancellationToken cancellationToken = default)
    {
        try
        {
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri, value, cancellationToken);
            if (response.IsSuccessStatusCode)
                return Response.OkResult();
            return Response.ErrorResult(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }

    public static async Task<Response> TryGetAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        try
        {
            // GetFromJsonAsync throws on a non-success status, so for GET the error text is the
            // exception message rather than the server's reply. A 2xx reply must be a JSON
            // boolean, which is handed to Response.Result.
            var response = await httpClient.GetFromJsonAsync<bool>(requestUri, defaultSerializerSettings, cancellationToken);
            return Response.Result(response);
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }

    public static async Task<Response<TResponse>> TryGetAsync<TResponse>(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await httpClient.GetFromJsonAsync<TResponse>(requestUri, defaultSerializerSettings, cancellationToken);
            return Response<TResponse>.OkResult(response);
        }
        catch (Exception ex)
        {
            return Response<TResponse>.ErrorResult(ex.Message);
        }
    }

    public static async Task<Response> TryPutAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        try
        {
            HttpResponseMessage response = await httpClient.PutAsync(requestUri, null, cancellationToken);
            if (response.IsSuccessStatusCode)
                return Response.OkResult();
            return Response.ErrorResult(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }

    public static async Task<Response> TryPutAsync(this HttpClient httpClient, string requestUri, string content, CancellationToken cancellationToken = default)
    {
        try
        {
            // The string is sent verbatim as the body with a UTF-8 application/json content type;
            // it is not checked to be JSON here.
            var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await httpClient.PutAsync(requestUri, httpContent, cancellationToken);
            if (response.IsSuccessStatusCode)
                return Response.OkResult();
            return Response.ErrorResult(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }

    public static async Task<Response> TryPutAsync(this HttpClient httpClient, string requestUri, object content, CancellationToken cancellationToken = default)
    {
        try
        {
            // Serialization failures are caught below and returned as an error result, the same
            // way network failures are inside the string overload.
            var json = content.SerializeObject(); 
            return await httpClient.TryPutAsync(requestUri, json, cancellationToken);
        }
        catch (Exception ex)
        {
            return Response.ErrorResult(ex.Message);
        }
    }
}
