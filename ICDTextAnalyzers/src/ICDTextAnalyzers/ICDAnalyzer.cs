/*
 * Base class for the ICD analyzers that adds helpers for running a phrase through the analyzer's
 * own token stream. Tokenize returns the distinct terms, while TokenizeWithTokenLocations records
 * each term with its offset and length in the phrase. Both helpers skip a lone hyphen and dispose
 * the stream they opened, and FoldToASCII is a standalone static helper built on Lucene's ASCII
 * folding.
 */
using Lucene.Net.Analysis;
using System;
using System.Collections.Generic;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Miscellaneous;

namespace ICDTextAnalyzers
{
  public abstract class ICDAnalyzer : Analyzer
  {
    protected const string NotSupportedTokenizer = "Not supported Tokenizer";

    public HashSet<string> Tokenize(string phrase)
    {
      HashSet<string> tokens = new HashSet<string>();
      TokenStream stream = GetTokenStream("value", phrase);
      // Lucene requires Reset before the first IncrementToken call.
      stream.Reset();
      while (stream.IncrementToken())
      {
        var bytesRef = stream.GetAttribute<ITermToBytesRefAttribute>();
        var strToken = bytesRef.ToString();
        if (!tokens.Contains(strToken) && strToken != "-")
          tokens.Add(strToken);
      }
      stream.Dispose();
      return tokens;
    }

    public TokensWithinText TokenizeWithTokenLocations(string phrase)
    {
      TokensWithinText tokensWithinText = new TokensWithinText(phrase);
      TokenStream stream = GetTokenStream("value", phrase);
      stream.Reset();
      while (stream.IncrementToken())
      {
        var bytesRef = stream.GetAttribute<ITermToBytesRefAttribute>();
        // The stored length is the end offset minus the start offset; for example, a term at
        // offsets 4 to 9 is stored with length 5.
        var offset = stream.GetAttribute<IOffsetAttribute>();
        var strToken = bytesRef.ToString();
        if (strToken != "-") //Exception in WLP with dash string
          tokensWithinText.AddTextWithinText(offset.StartOffset, offset.EndOffset - offset.StartOffset, strToken);
      }
      stream.Dispose();

      return tokensWithinText;
    }

    public static string FoldToASCII(string input)
    {
      char[] inputCharArray = input.ToCharArray();
      // One input character can fold into up to four output characters, so the buffer is four
      // times the input length. The returned length trims the unused tail; for example, an
      // accented e folds to plain e with length 1.
      char[] foldedCharArray = new char[input.Length * 4];
      var length = ASCIIFoldingFilter.FoldToASCII(inputCharArray, 0, foldedCharArray, 0, input.Length);
      return new string(foldedCharArray).Substring(0, length);
    }
  }
} // ns
