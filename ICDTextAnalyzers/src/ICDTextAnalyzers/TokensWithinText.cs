namespace ICDTextAnalyzers;

/// <summary>
/// Holds the source text together with the tokens found in it, in the order they were added.
/// </summary>
public class TokensWithinText
{
    public string FullText { get; set; }
    
    /// <summary>
    /// a list of structs (multiple return value) with information about token contents and position within the text.
    /// </summary>
    public List<TokenWithinText> TokensList
    {
        // Returns the live list and not a copy, so callers can change its contents.
        get { return _tokensList; }
    }

    private readonly List<TokenWithinText> _tokensList = new ();
    
    public TokensWithinText(string fullText)
    {
        FullText = fullText;
    }

    /// <summary>
    /// Start and length are stored as given. Nothing checks that they fall within FullText.
    /// </summary>
    public void AddTextWithinText(int start, int length, string token)
    {
        var textWithinText = new TokenWithinText(start, length, token);
        
        TokensList.Add(textWithinText);
    }
}
