/*
 * Turns synonym rule lines in the Elasticsearch text format into a Lucene SynonymMap. Each line is
 * normalized to inputs, separator, outputs, and GetExpanded yields one input-output pair per term;
 * these pairs are added to a builder that drops duplicate rules. With expand false, each input
 * maps to the outputs; with expand true, every term of the rule maps to the whole group.
 */
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICDTextAnalyzers
{
  public static class ElasticStyleSynonymFileReader
  {
    /// <summary>
    /// Internal separator placed between inputs and outputs. A line that already contains this
    /// character splits into more than two parts, and GetExpanded then skips it.
    /// </summary>
    private const char delim = '♔';

    public static SynonymMap GetLuceneSynonymMap(string[] lines, bool expand, bool includeOrig = false)
    {

      SynonymMap.Builder b = new SynonymMap.Builder(true);

      if (lines == null)
      {
        throw new ArgumentNullException(nameof(lines));
      }

      foreach (string nextLine in lines)
      {
        // All spaces are removed, so a phrase such as a b becomes the single term ab.
        var line = nextLine.Replace(" ", "");
        if (!line.Contains("=>"))
        {
          string[] splitLine = line.Split(',');
          if (splitLine.Length < 2)
            continue;

          // An equivalence line a,b,c becomes a,b,c, the separator, then a, so without expansion
          // each of a, b and c maps to a. Lines with fewer than two comma parts, including blank
          // lines, are skipped.
          line = line + delim + splitLine[0];
        }
        else
        {
          line = line.Replace("=>", delim.ToString());
        }

        foreach (var expanded in GetExpanded(line, expand))
        {
          b.Add(expanded.input, expanded.output, includeOrig);
        }
      }

      return b.Build();
    }

    private static (CharsRef input, CharsRef output) ConvertToCharRefs(IEnumerable<string> inputs, IEnumerable<string> outputs)
    {
      // Join puts the terms into one CharsRef separated by the builder's word separator, so
      // several outputs form one multi-word output.
      var charsRefInput = SynonymMap.Builder.Join(inputs.ToArray(), new CharsRef(500));
      var charsRefOutput = SynonymMap.Builder.Join(outputs.ToArray(), new CharsRef(500));
      return (charsRefInput, charsRefOutput);
    }

    private static IEnumerable<(CharsRef input, CharsRef output)> GetExpanded(string newline, bool expanded)
    {
      var inputOutputArray = newline.Split(delim);
      if (inputOutputArray.Length != 2)
      { // skip 
      }
      else
      {
        var inputs = inputOutputArray[0].Split(',');
        var orgOutputs = inputOutputArray[1].Split(',');

        if (!expanded)
        {
          foreach (string one in inputs)
          {
            yield return ConvertToCharRefs(new[] { one }, orgOutputs);
          }
        }
        else
        {
          // Union drops duplicates; for example, a,b=>b,c gives the group a, b, c, and each member
          // maps to that group.
          var merged = inputs.Union(orgOutputs);
          foreach (string one in merged)
          {
            yield return ConvertToCharRefs(new[] { one }, merged);
          }
        }
      }
    }
  }
}
