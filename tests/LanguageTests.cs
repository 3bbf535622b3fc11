/*
 * Tests for LanguageDetector and the Language wire names. Detect classifies text by script, Target
 * picks the translation direction from a primary and a secondary language, and the Contains
 * helpers report kana and Han characters.
 */
namespace Galnotro.Core.Tests;

public class LanguageTests
{
    /// <summary>
    /// The cases show the precedence. Hiragana, or katakana alone, means Japanese, but katakana
    /// with Han goes to Chinese. Hangul wins over Han. Cantonese needs two marker characters. One
    /// traditional form such as 們 makes TraditionalChinese. Latin gives English, and text with no
    /// letters falls back to Chinese.
    /// </summary>
    [Theory]
    [InlineData("今日は良い天気です", Language.Japanese)]   // 平假名与汉字并存
    [InlineData("カタカナ", Language.Japanese)]             // 只有片假名
    [InlineData("大阪タワー", Language.Chinese)]            // 片假名夹汉字：走中文判定
    [InlineData("안녕하세요 世界", Language.Korean)]
    [InlineData("佢喺屋企食緊飯", Language.Cantonese)]      // 两个粤语标记
    [InlineData("佢在家吃饭", Language.Chinese)]            // 只有一个
    [InlineData("我们去学校", Language.Chinese)]
    [InlineData("我們去学校", Language.TraditionalChinese)]
    [InlineData("Hello, world", Language.English)]
    [InlineData("12345 !?", Language.Chinese)]
    [InlineData(" \t\n ", Language.Chinese)]
    public void Detect_picks_language_by_script(string text, Language expected) =>
        Assert.Equal(expected, LanguageDetector.Detect(text));

    /// <summary>
    /// If the source is already the primary, it goes to the secondary. If that is the same language
    /// too, Chinese goes to English and anything else goes to Chinese.
    /// </summary>
    [Theory]
    [InlineData(Language.Japanese, Language.Chinese, Language.English, Language.Chinese)]  // 非主语言 → 主语言
    [InlineData(Language.Chinese, Language.Chinese, Language.English, Language.English)]   // 是主语言 → 副语言
    [InlineData(Language.Chinese, Language.Chinese, Language.Chinese, Language.English)]   // 主=副，主为中文
    [InlineData(Language.English, Language.English, Language.English, Language.Chinese)]   // 主=副，主非中文
    public void Target_routes_by_primary_and_secondary(Language source, Language primary, Language secondary, Language expected) =>
        Assert.Equal(expected, LanguageDetector.Target(source, primary, secondary));

    /// <summary>
    /// ContainsHan must read surrogate pairs to catch characters beyond the BMP, and ContainsCJK is
    /// kana or Han only, so Hangul gives false.
    /// </summary>
    [Theory]
    [InlineData("ひらがな", true, false)]
    [InlineData("ㇰㇱ", true, false)]        // 片假名语音扩展（Detect 不算）
    [InlineData("𠀀", false, true)]          // BMP 之外的汉字
    [InlineData("漢字かな", true, true)]
    [InlineData("한국어 abc", false, false)]
    public void Contains_kana_han_cjk(string text, bool kana, bool han)
    {
        Assert.Equal(kana, LanguageDetector.ContainsKana(text));
        Assert.Equal(han, LanguageDetector.ContainsHan(text));
        Assert.Equal(kana || han, LanguageDetector.ContainsCJK(text));
    }

    [Fact]
    public void Selectable_languages_and_wire_names()
    {
        Assert.Equal(new[] { "chinese", "traditionalChinese", "cantonese", "japanese", "korean", "english" },
            Languages.Selectable.Select(l => l.Wire()));
        Assert.Equal(new[] { "auto", "romaji", "hiragana" }, new[] { Language.Auto, Language.Romaji, Language.Hiragana }.Select(l => l.Wire()));
        // An undefined enum value falls back to chinese, and Auto, Romaji and Hiragana have wire
        // names without being selectable.
        Assert.Equal("chinese", ((Language)99).Wire());
    }
}
