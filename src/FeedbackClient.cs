/*
 * Sends one problem report about a translation as a JSON POST to the feedback endpoint. A Bearer
 * header is attached only when a non-empty token was given at construction, so anonymous reports
 * also go through. Failures are reported through AuthException, the same type the account clients
 * use.
 */
using System.Text.Json;

namespace Galnotro.Core;

/// 翻译反馈（decisions.md D23）：用户点「报错 / 意见」把一条出了问题的翻译上报给 Galnotro 服务端。
/// 端点：POST /v1/feedback（见 worker/src/feedback.ts）。有令牌时带上 Bearer；匿名也能报。
public sealed class FeedbackClient
{
    private readonly Uri _base;
    private readonly string? _token;
    private readonly HttpClient _http;

    public FeedbackClient(Uri baseUrl, string? token = null, HttpClient? http = null)
    {
        _base = baseUrl;
        _token = token;
        _http = http ?? new HttpClient();
    }

    /// 上报一条出了问题的翻译。<paramref name="reason"/> 是预设原因标签；<paramref name="comment"/> 是用户补充的意见原文。
    public async Task SubmitAsync(string tid, string source, string translation, Language target, string reason, string comment,
                                  string? context = null, CancellationToken ct = default)
    {
        // A null context is written as a JSON null field rather than omitted; the target goes out
        // as its wire name, for example TraditionalChinese becomes traditionalChinese.
        var body = new Dictionary<string, string?>
        {
            ["tid"] = tid,
            ["sourceText"] = source,
            ["translation"] = translation,
            ["target"] = target.Wire(),
            ["reason"] = reason,
            ["comment"] = comment,
            ["context"] = context,
        };
        var url = _base.ToString().TrimEnd('/') + "/v1/feedback";
        using var req = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json"),
        };
        if (!string.IsNullOrEmpty(_token)) req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _token);
        HttpResponseMessage resp;
        try { resp = await _http.SendAsync(req, ct); }
        catch (HttpRequestException ex) { throw new AuthException("网络错误：" + ex.Message); }
        // On success the response body is never read; it is read only to extract an error message,
        // falling back to a generic text with the status code.
        if (!resp.IsSuccessStatusCode)
        {
            var text = await resp.Content.ReadAsStringAsync(ct);
            string? msg = null;
            try { using var doc = JsonDocument.Parse(text); if (doc.RootElement.TryGetProperty("error", out var e)) msg = e.GetString(); } catch { }
            throw new AuthException(msg ?? $"提交失败 (HTTP {(int)resp.StatusCode})。", (int)resp.StatusCode);
        }
    }
}
