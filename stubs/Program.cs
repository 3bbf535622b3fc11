// 替身（stand-in）：代替账号服务（登录、账单）与翻译反馈端点，仅供本地运行示例与试用；不发邮件、不收款。
// 除 feedback.jsonl 外全部在内存里；启动：dotnet run --project stubs -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

var app = WebApplication.Create(args);
var codes = new ConcurrentDictionary<string, string>();    // 邮箱 → 最近一次发出的验证码
var sessions = new ConcurrentDictionary<string, string>(); // 令牌 → 邮箱
var feedbackLock = new object();
var jsonLine = new JsonSerializerOptions(JsonSerializerOptions.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);
string? BearerOf(HttpRequest req) =>
    req.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h["Bearer ".Length..] : null;
bool SignedIn(HttpRequest req) => BearerOf(req) is { } t && sessions.ContainsKey(t);
IResult PageLink(HttpRequest req) =>
    SignedIn(req) ? Results.Ok(new { url = $"{req.Scheme}://{req.Host}{req.PathBase}/billing/page" }) : Error(401, "请先登录。");

app.MapPost("/auth/email/start", (StartBody body) =>
{
    if (body.Email is null || !body.Email.Contains('@')) return Error(400, "请输入有效的邮箱地址。");
    var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
    codes[body.Email] = code;
    Console.WriteLine($"[替身] 发给 {body.Email} 的验证码：{code}");
    return Results.NoContent();
});

app.MapPost("/auth/email/verify", (VerifyBody body) =>
{
    if (body.Email is null || !codes.TryGetValue(body.Email, out var code) || code != body.Code)
        return Error(400, "验证码错误或已失效。");
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[token] = body.Email;
    return Results.Ok(new { token, email = body.Email });
});

// 账单：只认 verify 发出的令牌；替身里没有任何途径变成 pro。
app.MapGet("/billing/status", (HttpRequest req) =>
{
    if (!SignedIn(req)) return Error(401, "请先登录。");
    var now = DateTimeOffset.UtcNow;
    var periodEnd = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1);
    return Results.Ok(new { plan = "free", status = "active", used = 0, quota = 100, periodEnd = periodEnd.ToUnixTimeSeconds() });
});
app.MapPost("/billing/checkout", PageLink);
app.MapPost("/billing/portal", PageLink);
app.MapGet("/billing/page", () => Results.Text("这里是本地替身：不收取任何款项，也不能升级套餐。\n", "text/plain; charset=utf-8"));

app.MapPost("/v1/feedback", (HttpRequest req, FeedbackBody body) =>
{
    if (BearerOf(req) is not null && !SignedIn(req)) return Error(401, "登录已失效，请重新登录。");
    string?[] required = { body.Tid, body.SourceText, body.Translation, body.Target, body.Reason };
    if (required.Any(string.IsNullOrEmpty)) return Error(400, "反馈内容不完整。");
    var line = JsonSerializer.Serialize(body, jsonLine);
    lock (feedbackLock) File.AppendAllText("feedback.jsonl", line + "\n");
    Console.WriteLine($"[替身] 收到反馈：{line}");
    return Results.NoContent();
});

app.Run();

record StartBody(string? Email, string? Lang);
record VerifyBody(string? Email, string? Code);
record FeedbackBody(string? Tid, string? SourceText, string? Translation, string? Target, string? Reason, string? Comment, string? Context);
