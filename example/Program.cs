// 示例：用本库走一遍识别语种、邮箱登录、额度与付款链接、翻译反馈。
// dotnet run --project example -- BASE_URL EMAIL TEXT TRANSLATION（验证码从标准输入读）
using Galnotro.Core;

// Exactly four arguments are needed; otherwise usage goes to standard error with exit code 2,
// apart from the 1 for service errors.
if (args.Length != 4)
{
    Console.Error.WriteLine("用法：dotnet run --project example -- BASE_URL EMAIL TEXT TRANSLATION");
    return 2;
}
var (baseUrl, email, text, translation) = (new Uri(args[0]), args[1], args[2], args[3]);
using var http = new HttpClient();

var source = LanguageDetector.Detect(text);
// With Chinese as primary and English as secondary, Chinese text goes to English and any other
// detected language to Chinese.
var target = LanguageDetector.Target(source, Language.Chinese, Language.English);
Console.WriteLine($"原文语种：{source.Wire()}；主语言中文、副语言英语时译为：{target.Wire()}");

try
{
    var auth = new AuthClient(baseUrl, http);
    await auth.StartEmailAsync(email, "zh");
    Console.Write($"验证码已发到 {email}，请输入：");
    // ReadLine gives null once standard input is closed, and that becomes an empty code instead of
    // a null argument.
    var session = await auth.VerifyAsync(email, Console.ReadLine()?.Trim() ?? "");
    Console.WriteLine($"已登录：{session.Email}");

    var billing = new BillingClient(baseUrl, http);
    var status = await billing.StatusAsync(session.Token);
    Console.WriteLine($"套餐：{status.Plan}（{status.Status}），已用 {status.Used}/{status.Quota}，比例 {status.FractionUsed:P0}，Pro：{status.IsPro}");
    Console.WriteLine($"付款页：{await billing.CheckoutUrlAsync(session.Token)}");
    Console.WriteLine($"套餐管理页：{await billing.PortalUrlAsync(session.Token)}");

    var feedback = new FeedbackClient(baseUrl, session.Token, http);
    await feedback.SubmitAsync(Guid.NewGuid().ToString("N"), text, translation, target, "wrong", "示例上报");
    Console.WriteLine("反馈已发送。");
    return 0;
}
catch (AuthException ex)
{
    // StatusCode is null when no HTTP reply arrived, as on a network failure, and is then printed
    // as 无.
    Console.Error.WriteLine($"出错：{ex.Message}（HTTP {ex.StatusCode?.ToString() ?? "无"}）");
    return 1;
}
