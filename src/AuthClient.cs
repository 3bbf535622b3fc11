/*
 * Performs the two-step email sign-in: StartEmailAsync asks the service to send a code, and
 * VerifyAsync posts that code back and turns the reply into an AuthSession. Both go through
 * PostAsync, which sends a JSON body and converts network failures and non-success statuses into
 * AuthException.
 */
using System.Text.Json;

namespace Galnotro.Core;

/// 与跨平台 galnotro-account（Worker）对话的登录 API 客户端（见 docs/02-跨平台设计.md §3）：
///   · POST /auth/email/start   { email, lang }        -> 204（验证码已发到邮箱）
///   · POST /auth/email/verify  { email, code }        -> { token, email }
/// 网络/解析细节在这里，App 层只认抛出的 <see cref="AuthException"/> 与返回的模型。

/// 账号服务接口异常（可带上 HTTP 状态码）。
public sealed class AuthException : Exception
{
    /// <summary>
    /// Null when no HTTP status applies, as with network errors or an unparseable success reply.
    /// </summary>
    public int? StatusCode { get; }
    public AuthException(string message, int? statusCode = null) : base(message) { StatusCode = statusCode; }
}

/// 登录成功后的会话：令牌与邮箱。
public sealed record AuthSession(string Token, string Email);

public sealed class AuthClient
{
    private readonly Uri _base;
    private readonly HttpClient _http;

    // 直接复用调用方的 HttpClient（含其超时配置）。
    public AuthClient(Uri baseUrl, HttpClient? http = null)
    {
        _base = baseUrl;
        _http = http ?? new HttpClient();
    }

    public Task StartEmailAsync(string email, string lang, CancellationToken ct = default) =>
        PostAsync("auth/email/start", new Dictionary<string, string> { ["email"] = email, ["lang"] = lang }, ct);

    public async Task<AuthSession> VerifyAsync(string email, string code, CancellationToken ct = default)
    {
        var json = await PostAsync("auth/email/verify", new Dictionary<string, string> { ["email"] = email, ["code"] = code }, ct);
        try
        {
            using var doc = JsonDocument.Parse(json);
            var tok = doc.RootElement.GetProperty("token").GetString();
            var em = doc.RootElement.GetProperty("email").GetString();
            // A JSON null or an empty string in either field is treated the same as malformed
            // JSON.
            if (string.IsNullOrEmpty(tok) || string.IsNullOrEmpty(em)) throw new AuthException("登录服务响应异常，请重试。");
            return new AuthSession(tok, em);
        }
        catch (JsonException) { throw new AuthException("登录服务响应异常，请重试。"); }
    }

    private async Task<string> PostAsync(string path, Dictionary<string, string> body, CancellationToken ct)
    {
        // Trimming the trailing slash keeps exactly one separator, so a base ending in /api/ or in
        // /api both give /api/auth/email/start.
        var url = _base.ToString().TrimEnd('/') + "/" + path;
        using var req = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(JsonSerializer.Serialize(body), System.Text.Encoding.UTF8, "application/json"),
        };
        HttpResponseMessage resp;
        // Only HttpRequestException is wrapped; cancellation through ct or a client timeout
        // escapes as the cancellation exception SendAsync throws.
        try { resp = await _http.SendAsync(req, ct); }
        catch (HttpRequestException ex) { throw new AuthException("网络错误：" + ex.Message); }
        var text = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
        {
            string? msg = null;
            // Uses the service's own error string when the body is JSON with an error field;
            // otherwise msg stays null and a generic message carrying the status code is used.
            try { using var doc = JsonDocument.Parse(text); if (doc.RootElement.TryGetProperty("error", out var e)) msg = e.GetString(); } catch {}
            throw new AuthException(msg ?? $"登录服务返回错误 (HTTP {(int)resp.StatusCode})。", (int)resp.StatusCode);
        }
        return text;
    }
}
