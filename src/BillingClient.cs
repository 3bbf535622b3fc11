/*
 * Fetches plan and usage for a signed-in user and obtains redirect URLs for payment and plan
 * management. Every request goes through CallAsync with the caller-supplied token as a Bearer
 * header. StatusAsync deserializes the reply into BillingStatus, while the two URL methods share
 * UrlFromAsync to pull out a single url field. Failures surface as AuthException, with the HTTP
 * status attached when a response arrived.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Galnotro.Core;

/// 账户与额度（见 docs/02-跨平台设计.md §3）：
///   · GET  /billing/status    -> { plan, status, used, quota, periodEnd }
///   · POST /billing/checkout  -> { url }       跳转付款页
///   · POST /billing/portal    -> { url }       跳转套餐管理页
/// 全部带 Bearer 令牌。额度展示用，绝不用来做本地判断（真值在服务端）。
public sealed class BillingStatus
{
    /// <summary>
    /// These defaults apply when the reply omits a field, and fields match only these exact names
    /// because the deserializer call passes no options.
    /// </summary>
    [JsonPropertyName("plan")] public string Plan { get; set; } = "free";
    [JsonPropertyName("status")] public string Status { get; set; } = "";
    [JsonPropertyName("used")] public int Used { get; set; }
    [JsonPropertyName("quota")] public int Quota { get; set; }
    [JsonPropertyName("periodEnd")] public long? PeriodEnd { get; set; }
    public bool IsPro => Plan == "pro";
    /// <summary>
    /// Capped at 1 and guarded against a zero quota: Used 150 of Quota 100 gives 1.0, Used 30 of
    /// 100 gives 0.3, and any Used with Quota 0 gives 0.
    /// </summary>
    public double FractionUsed => Quota > 0 ? Math.Min(1.0, (double)Used / Quota) : 0;
}

public sealed class BillingClient
{
    private readonly Uri _base;
    private readonly HttpClient _http;
    public BillingClient(Uri baseUrl, HttpClient? http = null) { _base = baseUrl; _http = http ?? new HttpClient(); }

    public async Task<BillingStatus> StatusAsync(string token, CancellationToken ct = default)
    {
        var json = await CallAsync("billing/status", HttpMethod.Get, token, ct);
        try
        {
            // A literal JSON null deserializes to null, which is turned into the same error as
            // malformed JSON.
            return JsonSerializer.Deserialize<BillingStatus>(json) ?? throw new AuthException("登录服务响应异常，请重试。");
        }
        catch (JsonException) { throw new AuthException("登录服务响应异常，请重试。"); }
    }

    public Task<string> CheckoutUrlAsync(string token, CancellationToken ct = default) => UrlFromAsync("billing/checkout", token, ct);
    public Task<string> PortalUrlAsync(string token, CancellationToken ct = default) => UrlFromAsync("billing/portal", token, ct);

    private async Task<string> UrlFromAsync(string path, string token, CancellationToken ct)
    {
        var json = await CallAsync(path, HttpMethod.Post, token, ct);
        try
        {
            using var doc = JsonDocument.Parse(json);
            var url = doc.RootElement.GetProperty("url").GetString();
            if (string.IsNullOrEmpty(url)) throw new AuthException("登录服务响应异常，请重试。");
            return url;
        }
        catch (JsonException) { throw new AuthException("登录服务响应异常，请重试。"); }
    }

    private async Task<string> CallAsync(string path, HttpMethod method, string token, CancellationToken ct)
    {
        var url = _base.ToString().TrimEnd('/') + "/" + path;
        // No content is attached, so the POST endpoints are called with an empty body and only the
        // Bearer header.
        using var req = new HttpRequestMessage(method, url);
        req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        HttpResponseMessage resp;
        try { resp = await _http.SendAsync(req, ct); }
        catch (HttpRequestException ex) { throw new AuthException("网络错误：" + ex.Message); }
        var body = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
        {
            string? msg = null;
            try { using var doc = JsonDocument.Parse(body); if (doc.RootElement.TryGetProperty("error", out var e)) msg = e.GetString(); } catch { }
            throw new AuthException(msg ?? $"登录服务返回错误 (HTTP {(int)resp.StatusCode})。", (int)resp.StatusCode);
        }
        return body;
    }
}
