/*
 * Carries optional style and background strings plus a glossary of source-to-translation pairs,
 * empty by default.
 */
namespace Galnotro.Core;

/// Options for a translation request.
public sealed class TranslationOptions
{
    public string? Style { get; init; }
    public string? Background { get; init; }
    public IReadOnlyList<(string Source, string Translation)> Glossary { get; init; } = Array.Empty<(string, string)>();
}
