/*
 * Defines the supported languages with their wire names and guesses a text's language from the
 * Unicode script ranges its code points fall in. Detect counts code points per script, then
 * applies a fixed priority, using two character sets to split Han text into Cantonese, traditional
 * or simplified Chinese. Target then picks the translation target from a source language and the
 * user's primary and secondary choices. The Contains helpers answer narrower script questions.
 */
using System.Text;

namespace Galnotro.Core;

/// 语言与本机语种识别，移植自 native/Galnotro/Sources/GalnotroCore/LanguageDetector.swift
/// （原版基于 NaturalLanguage.NLLanguageRecognizer；C# 侧用脚本启发式近似：
///  假名 → 日语、谚文 → 韩语、粤语标记词/繁体字形 → 粤语/繁体中文、汉字 → 中文、拉丁字母 → 英语）。

/// 语言（线上名见 <see cref="LanguageExtensions.Wire"/>）；默认值为中文。
public enum Language { Chinese, TraditionalChinese, Cantonese, Japanese, Korean, English, Auto, Romaji, Hiragana }

/// 可选作主 / 副语言的语言（无「自动」）——设置界面与 options.js 的列表一致。
public static class Languages
{
    public static readonly Language[] Selectable =
    {
        Language.Chinese, Language.TraditionalChinese, Language.Cantonese,
        Language.Japanese, Language.Korean, Language.English,
    };
}

public static class LanguageExtensions
{
    /// 与 smart-translate-api / options.js 的缩写一致（Language.rawValue）。
    public static string Wire(this Language lang) => lang switch
    {
        Language.Chinese => "chinese",
        Language.TraditionalChinese => "traditionalChinese",
        Language.Cantonese => "cantonese",
        Language.Japanese => "japanese",
        Language.Korean => "korean",
        Language.English => "english",
        Language.Auto => "auto",
        Language.Romaji => "romaji",
        Language.Hiragana => "hiragana",
        _ => "chinese",
    };
}

public static class LanguageDetector
{
    public static Language Detect(string text)
    {
        var trimmed = text.Trim();
        // Empty or whitespace-only input falls back to Chinese, as does text with no recognised
        // script, such as digits or punctuation only.
        if (trimmed.Length == 0) return Language.Chinese;

        int hiragana = 0, katakana = 0, korean = 0, han = 0, latin = 0;
        // Enumerating runes rather than chars counts a surrogate pair as one code point.
        foreach (Rune rune in trimmed.EnumerateRunes())
        {
            int cp = rune.Value;
            if (cp >= 0x3040 && cp <= 0x309F) hiragana++;
            else if ((cp >= 0x30A0 && cp <= 0x30FF) || (cp >= 0xFF66 && cp <= 0xFF9D)) katakana++;
            else if ((cp >= 0xAC00 && cp <= 0xD7A3) || (cp >= 0x1100 && cp <= 0x11FF) || (cp >= 0x3130 && cp <= 0x318F)) korean++;
            else if ((cp >= 0x4E00 && cp <= 0x9FFF) || (cp >= 0x3400 && cp <= 0x4DBF) || (cp >= 0xF900 && cp <= 0xFAFF)) han++;
            else if ((cp >= 0x0041 && cp <= 0x005A) || (cp >= 0x0061 && cp <= 0x007A)) latin++;
        }

        // Order matters: any hiragana means Japanese even beside Han or Hangul, Hangul beats
        // katakana, and katakana mixed with Han drops through to the Han branch and ends up as a
        // Chinese variant.
        if (hiragana > 0) return Language.Japanese;
        if (korean > 0) return Language.Korean;
        if (katakana > 0 && han == 0) return Language.Japanese;        // 只有片假名、没有汉字
        if (han > 0)
        {
            int canton = 0, trad = 0;
            foreach (char ch in trimmed)
            {
                if (CantoneseMarkers.Contains(ch)) canton++;
                if (TradChars.Contains(ch)) trad++;
            }
            // Occurrences are counted rather than distinct characters, so one marker repeated
            // twice qualifies. Cantonese is tested first, so text with two markers plus
            // traditional characters counts as Cantonese.
            if (canton >= 2) return Language.Cantonese;
            if (trad > 0) return Language.TraditionalChinese;
            return Language.Chinese;
        }
        if (latin > 0) return Language.English;
        return Language.Chinese;
    }

    // 粤语书面强标记词（与 smart-translate-api/src/providers/cantonese.js 同源 + 相邻常用字）。
    // 不像日/韩那样"出现一次就定语种"——至少出现两次才判粤语。
    private static readonly HashSet<char> CantoneseMarkers = new("嘅喺咗哋㗎啲嘢冇乜嚟睇諗嗰揾攞佢唔係咁嘞");

    // 繁体高频字（出现即判繁体中文）。
    private static readonly HashSet<char> TradChars = new("這個們時國會學來對開發過為點體萬與實經語區愛樣東車馬電話當後產龍廣團隊專屬");

    // ---- 语言变体：直译目标由「主要语言 / 副语言（语种提示）」决定，不再按原文变体联动 ----

    /// 供翻译路由按（条目原文语种, 主, 副）选直译目标：原文不是主语言 → 译为主语言；**是**主语言 → 译为副语言。
    /// 主、副相同时兜底：主语言是中文 → 译英语，否则译中文。
    public static Language Target(Language source, Language primary, Language secondary)
    {
        // With primary Chinese and secondary English, a Japanese source goes to Chinese and a
        // Chinese source goes to English. With both set to Chinese, a Chinese source goes to
        // English; with both set to English, an English source goes to Chinese.
        if (source != primary) return primary;          // 其它语言 → 译为主语言
        if (secondary != primary) return secondary;     // 撞到主语言 → 译为副语言
        return primary == Language.Chinese ? Language.English : Language.Chinese; // 主=副兜底
    }

    /// 是否含假名（平假名/片假名）。
    public static bool ContainsKana(string text)
    {
        foreach (Rune r in text.EnumerateRunes())
        {
            int c = r.Value;
            if ((c >= 0x3040 && c <= 0x309F) || (c >= 0x30A0 && c <= 0x30FF)
                || (c >= 0x31F0 && c <= 0x31FF) || (c >= 0xFF66 && c <= 0xFF9D)) return true;
        }
        return false;
    }

    /// 是否含汉字（CJK 统一汉字及扩展区）。
    public static bool ContainsHan(string text)
    {
        foreach (Rune r in text.EnumerateRunes())
        {
            int c = r.Value;
            if ((c >= 0x4E00 && c <= 0x9FFF) || (c >= 0x3400 && c <= 0x4DBF)
                || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0x20000 && c <= 0x2FA1F)) return true;
        }
        return false;
    }

    /// 含 CJK 任一（汉字或假名）= CJK 文本。
    public static bool ContainsCJK(string text) => ContainsKana(text) || ContainsHan(text);
}
