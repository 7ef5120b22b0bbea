/*
 * Adapts the Jieba segmenter to a Lucene Tokenizer. The first IncrementToken after a Reset reads
 * the whole input, segments it once (in search mode when requested) and caches the token list.
 * Later calls walk that list by position and fill the term and offset attributes. Reset clears the
 * cache so the next input is read afresh, and End reports the corrected input length as the final
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using JiebaNet.Segmenter;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;

namespace JiebaNet.Integration.LuceneNet
{
  public class JiebaTokenizer : Tokenizer
  {
    private readonly JiebaSegmenter segmenter;
    private List<JiebaNet.Segmenter.Token> tokens;
    /// <summary>
    /// Index of the current token. It starts at -1 because IncrementToken increments before
    /// reading.
    /// </summary>
    private int position = -1;
    private int finalOffset;
    private const int IO_BUFFER_SIZE = 4096;
    private readonly CharacterUtils.CharacterBuffer ioBuffer = CharacterUtils.NewCharacterBuffer(IO_BUFFER_SIZE);
    private ICharTermAttribute termAtt;
    private IOffsetAttribute offsetAtt;
    private readonly bool _useSearchTokenizer;

    public JiebaTokenizer(TextReader input, JiebaSegmenter seg, bool useSearchTokenizer) 
      : base(input)
    {
      this.Init();
      this.segmenter = seg;
      _useSearchTokenizer = useSearchTokenizer;
    }

    public List<JiebaNet.Segmenter.Token> GetTokens()
    {
      if (this.tokens == null)
      {
        string text = this.m_input.ReadToEnd();
        // End() reports the end of the whole input.
        this.finalOffset = this.CorrectOffset(text.Length);
        if (_useSearchTokenizer)
        {
          this.tokens = this.segmenter.Tokenize(text, TokenizerMode.Search).ToList();
        }
        else
        {
          this.tokens = this.segmenter.Tokenize(text).ToList();
        }
      }
      return this.tokens;
    }

    private void Init()
    {
      this.termAtt = this.AddAttribute<ICharTermAttribute>();
      this.offsetAtt = this.AddAttribute<IOffsetAttribute>();
    }

    public sealed override bool IncrementToken()
    {
      this.ClearAttributes();
      this.position++;
      // Past the last token, the stream calls End itself, which sets the final offset.
      if (this.position >= this.GetTokens().Count)
      {
        this.End();
        return false;
      }
      JiebaNet.Segmenter.Token token = this.GetTokens()[this.position];
      this.termAtt.Append(token.Word);
      this.offsetAtt.SetOffset(token.StartIndex, token.EndIndex);
      return true;
    }

    /// <summary>
    /// Segments the given text directly, independent of the reader input and the cached tokens.
    /// </summary>
    public IEnumerable<JiebaNet.Segmenter.Token> Tokenize(string text, TokenizerMode mode = TokenizerMode.Search)
    {
      return this.segmenter.Tokenize(text, mode);
    }

    public sealed override void End()
    {
      base.End();
      this.offsetAtt.SetOffset(this.finalOffset, this.finalOffset);
    }

    /// <summary>
    /// Needed between inputs: without clearing tokens, GetTokens would keep returning the previous
    /// text's segments.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      this.position = -1;
      this.tokens = null;
      this.finalOffset = 0;
      this.ioBuffer.Reset();
    }
  }
} // ns
