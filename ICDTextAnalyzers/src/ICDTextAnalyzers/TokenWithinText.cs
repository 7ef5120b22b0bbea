namespace ICDTextAnalyzers;

/// <summary>
/// Use this struct to keep track of a limited amount of text positions
/// You can use it for example for:
///     - Keeping track of tokens position
///     - Creating a very small database of text segments
/// </summary>
public struct TokenWithinText
{
    /// <summary>
    /// Position of start
    /// </summary>
    public int Start { get; set; }
    /// <summary>
    /// Number of characters in text segment
    /// </summary>
    public int Length { get; set; }
    /// <summary>
    /// Any string
    /// </summary>
    public string Token { get; set; }

    /// <summary>
    /// The values are stored without checks. Negative or out-of-range positions are kept as they
    /// are.
    /// </summary>
    public TokenWithinText(int start, int length, string token)
    {
        Start = start;
        Length = length;
        Token = token;
    }
}
