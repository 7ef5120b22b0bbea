/*
 * Chooses which tokenizer the Swedish, Turkish and Uzbek analyzers build.
 */
namespace ICDTextAnalyzers;

public enum TokenizerEnum
{
    StandardTokenizer,
    NoHyphenPatternTokenizer
}
