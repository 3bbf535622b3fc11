using System.Net;
using System.Text.Json;

namespace Galnotro.Core.Tests;

/// 记下请求、按测试设定的状态与正文回复（或抛出 HttpRequestException）的处理器。
sealed class FakeHandler(HttpStatusCode status = HttpStatusCode.OK, string reply = "", bool fail = false) : HttpMessageHandler
{
    /// <summary>
    /// Holds only the most recent request, which is enough because each test makes one call per
    /// handler.
    /// </summary>
    public HttpRequestMessage? Request;
    public string? Body;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Request = request;
        // The body is read before the failure check, so a call that then throws still leaves its
        // request and payload recorded; Body stays null for a request with no content.
        Body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
        if (fail) throw new HttpRequestException("connection refused");
        // StringContent defaults to text/plain, so the clients must parse the JSON without a JSON
        // content type.
        return new HttpResponseMessage(status) { Content = new StringContent(reply) };
    }
}

public class ClientTests
{
    static readonly Uri Base = new("http://svc.test/api/");

    /// <summary>
    /// A null body makes the parse throw, which fails the test instead of giving an empty element.
    /// </summary>
    static JsonElement Json(string? body) => JsonDocument.Parse(body!).RootElement;

    [Fact]
    public async Task StartEmail_posts_email_and_lang()
    {
        var h = new FakeHandler(HttpStatusCode.NoContent);
        await new AuthClient(Base, new HttpClient(h)).StartEmailAsync("a@b.c", "zh");
        Assert.Equal(HttpMethod.Post, h.Request!.Method);
        Assert.Equal("http://svc.test/api/auth/email/start", h.Request.RequestUri!.ToString());
        var body = Json(h.Body);
        Assert.Equal(("a@b.c", "zh"), (body.GetProperty("email").GetString(), body.GetProperty("lang").GetString()));
    }

    [Fact]
    public async Task Verify_returns_session()
    {
        var h = new FakeHandler(reply: """{"token":"tok","email":"a@b.c"}""");
        var session = await new AuthClient(Base, new HttpClient(h)).VerifyAsync("a@b.c", "123456");
        // AuthSession compares by value, so this checks both the token and the email taken from
        // the reply.
        Assert.Equal(new AuthSession("tok", "a@b.c"), session);
        Assert.Equal("http://svc.test/api/auth/email/verify", h.Request!.RequestUri!.ToString());
        Assert.Equal("123456", Json(h.Body).GetProperty("code").GetString());
    }

    [Fact]
    public async Task Status_reads_plan_and_quota_with_bearer()
    {
        var h = new FakeHandler(reply: """{"plan":"pro","status":"active","used":25,"quota":100,"periodEnd":1800000000}""");
        var s = await new BillingClient(Base, new HttpClient(h)).StatusAsync("tok");
        Assert.Equal(HttpMethod.Get, h.Request!.Method);
        Assert.Equal("http://svc.test/api/billing/status", h.Request.RequestUri!.ToString());
        Assert.Equal("Bearer tok", h.Request.Headers.Authorization!.ToString());
        Assert.True(s.IsPro);
        // periodEnd is Unix seconds, kept as a long.
        Assert.Equal(("active", 25, 100, 1800000000L), (s.Status, s.Used, s.Quota, s.PeriodEnd));
        // 25 used of a quota of 100 gives 0.25.
        Assert.Equal(0.25, s.FractionUsed);
    }

    [Theory]
    [InlineData("billing/checkout")]
    [InlineData("billing/portal")]
    public async Task Checkout_and_portal_return_url(string path)
    {
        var h = new FakeHandler(reply: """{"url":"https://pay.test/x"}""");
        var billing = new BillingClient(Base, new HttpClient(h));
        var url = path == "billing/checkout" ? await billing.CheckoutUrlAsync("tok") : await billing.PortalUrlAsync("tok");
        Assert.Equal("https://pay.test/x", url);
        Assert.Equal(HttpMethod.Post, h.Request!.Method);
        Assert.Equal("http://svc.test/api/" + path, h.Request.RequestUri!.ToString());
        Assert.Equal("Bearer tok", h.Request.Headers.Authorization!.ToString());
    }

    [Theory]
    [InlineData("tok")]
    [InlineData(null)]
    public async Task Feedback_posts_report_signed_in_or_anonymous(string? token)
    {
        var h = new FakeHandler(HttpStatusCode.NoContent);
        await new FeedbackClient(Base, token, new HttpClient(h)).SubmitAsync("t1", "src", "bad", Language.TraditionalChinese, "wrong", "note");
        Assert.Equal(HttpMethod.Post, h.Request!.Method);
        Assert.Equal("http://svc.test/api/v1/feedback", h.Request.RequestUri!.ToString());
        // An anonymous client sends no Authorization header at all, so the null-conditional yields
        // null.
        Assert.Equal(token is null ? null : "Bearer tok", h.Request.Headers.Authorization?.ToString());
        var body = Json(h.Body);
        // The enum value TraditionalChinese must go out in camelCase, as traditionalChinese.
        Assert.Equal(("t1", "src", "bad", "traditionalChinese", "wrong", "note"),
            (body.GetProperty("tid").GetString(), body.GetProperty("sourceText").GetString(), body.GetProperty("translation").GetString(),
             body.GetProperty("target").GetString(), body.GetProperty("reason").GetString(), body.GetProperty("comment").GetString()));
        // An unset context is still sent, as an explicit JSON null, not left out.
        Assert.Equal(JsonValueKind.Null, body.GetProperty("context").ValueKind);
    }

    /// <summary>
    /// Maps a client name to one representative call. The feedback case is anonymous and has an
    /// empty comment, so errors are tested without a token.
    /// </summary>
    static Task Call(string client, HttpClient http) => client switch
    {
        "auth" => new AuthClient(Base, http).StartEmailAsync("a@b.c", "zh"),
        "billing" => new BillingClient(Base, http).StatusAsync("tok"),
        _ => new FeedbackClient(Base, null, http).SubmitAsync("t", "s", "x", Language.English, "r", ""),
    };

    [Theory]
    [InlineData("auth")]
    [InlineData("billing")]
    [InlineData("feedback")]
    public async Task Error_replies_become_AuthException(string client)
    {
        var withError = await Assert.ThrowsAsync<AuthException>(() =>
            Call(client, new HttpClient(new FakeHandler(HttpStatusCode.BadRequest, """{"error":"验证码错误"}"""))));
        // The reply's error field becomes the message, and the status becomes the int 400.
        Assert.Equal(("验证码错误", 400), (withError.Message, withError.StatusCode));

        var nonJson = await Assert.ThrowsAsync<AuthException>(() =>
            Call(client, new HttpClient(new FakeHandler(HttpStatusCode.BadGateway, "<html>oops</html>"))));
        // With no readable error field, the message falls back to naming the HTTP status.
        Assert.Contains("(HTTP 502)", nonJson.Message);
        Assert.Equal(502, nonJson.StatusCode);

        var transport = await Assert.ThrowsAsync<AuthException>(() => Call(client, new HttpClient(new FakeHandler(fail: true))));
        Assert.StartsWith("网络错误：", transport.Message);
        // A transport failure has no HTTP reply, so StatusCode is null.
        Assert.Null(transport.StatusCode);
    }

    [Fact]
    public async Task Unusable_success_replies_become_AuthException()
    {
        // Replies that parse but are unusable (an empty token, an empty url, or a literal JSON
        // null) are rejected rather than passed on.
        var auth = new AuthClient(Base, new HttpClient(new FakeHandler(reply: """{"token":"","email":"a@b.c"}""")));
        await Assert.ThrowsAsync<AuthException>(() => auth.VerifyAsync("a@b.c", "1"));
        var noUrl = new BillingClient(Base, new HttpClient(new FakeHandler(reply: """{"url":""}""")));
        await Assert.ThrowsAsync<AuthException>(() => noUrl.CheckoutUrlAsync("tok"));
        var nullStatus = new BillingClient(Base, new HttpClient(new FakeHandler(reply: "null")));
        await Assert.ThrowsAsync<AuthException>(() => nullStatus.StatusAsync("tok"));
    }

    /// <summary>
    /// Cases: {} falls back to plan free, not Pro, fraction 0. "Pro" with a capital is not Pro, so
    /// the check is case-sensitive. 150 of 100 is clamped to 1.0. A quota of 0 gives 0 instead of
    /// dividing by zero.
    /// </summary>
    [Theory]
    [InlineData("{}", "free", false, 0.0)]
    [InlineData("""{"plan":"Pro","used":150,"quota":100}""", "Pro", false, 1.0)]
    [InlineData("""{"plan":"pro","used":5,"quota":0}""", "pro", true, 0.0)]
    public async Task Status_rules(string reply, string plan, bool isPro, double fraction)
    {
        var s = await new BillingClient(Base, new HttpClient(new FakeHandler(reply: reply))).StatusAsync("tok");
        Assert.Equal((plan, isPro, fraction), (s.Plan, s.IsPro, s.FractionUsed));
    }
}
