/*
 * Gives the app typed reads of its data endpoints. Each method maps to one relative path, and all
 * but two append the subscription Guid. The call goes through TryGetAsync, so callers get a
 * Response wrapper instead of the raw HTTP result. None of the methods holds state beyond the
 * shared HttpClient, so calls can run in any order.
 */
using System.Net.Http.Json;
using System.Text.Json;
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Services;

public class DataService
{
    private readonly HttpClient httpClient;

    public DataService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    /// <summary>
    /// GetPayments and GetSettings are the only calls that take no Guid. Their paths are fixed, so
    /// they do not depend on the subscription.
    /// </summary>
    public Task<Response<Models.Payments>> GetPayments(CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Models.Payments>("payments", cancellationToken);
    }

    /// <summary>
    /// The Guid is interpolated with its default hyphenated format, so the server must accept that
    /// form in the path segment.
    /// </summary>
    public Task<Response<Models.FeaturesResponse>> GetFeatures(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Models.FeaturesResponse>($"features/{sub}", cancellationToken);
    }

    public Task<Response<Models.ClientSettingsResponse>> GetSettings(CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Models.ClientSettingsResponse>("clientsettings", cancellationToken);
    }

    public Task<Response<Models.ParentUserBase>> GetParentUser(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Models.ParentUserBase>($"parentuser/{sub}", cancellationToken);
    }

    public Task<Response<Models.StudentUserBase>> GetStudentUser(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Models.StudentUserBase>($"studentuser/{sub}", cancellationToken);
    }

    /// <summary>
    /// This call returns a flat sequence. The calls below return dictionaries keyed by Guid, one
    /// entry per key, with a list or a single object as the value.
    /// </summary>
    public Task<Response<IEnumerable<Models.StudentUser>>> GetChildren(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<IEnumerable<Models.StudentUser>>($"children/{sub}", cancellationToken);
    }

    /// <summary>
    /// A missing key in the returned dictionary means the server sent nothing for it. Callers
    /// should look keys up with TryGetValue rather than the indexer.
    /// </summary>
    public Task<Response<Dictionary<Guid, IEnumerable<Models.Teacher>>>> GetTeachers(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Dictionary<Guid, IEnumerable<Models.Teacher>>>($"teachers/{sub}", cancellationToken);
    }

    public Task<Response<Dictionary<Guid, Models.EDT>>> GetEDT(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Dictionary<Guid, Models.EDT>>($"edt/{sub}", cancellationToken);
    }

    public Task<Response<Dictionary<Guid, Models.Attendances>>> GetAbsRet(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Dictionary<Guid, Models.Attendances>>($"absret/{sub}", cancellationToken);
    }

    public Task<Response<Dictionary<Guid, IEnumerable<Models.Notice>>>> GetNotices(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Dictionary<Guid, IEnumerable<Models.Notice>>>($"notices/{sub}", cancellationToken);
    }

    public Task<Response<Dictionary<Guid, IEnumerable<Models.Note>>>> GetNotes(Guid sub, CancellationToken cancellationToken = default)
    {
        return this.httpClient.TryGetAsync<Dictionary<Guid, IEnumerable<Models.Note>>>($"notes/{sub}", cancellationToken);
    }
}
