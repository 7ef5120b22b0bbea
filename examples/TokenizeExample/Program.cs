// Tokenizes a phrase: TokenizeExample <conf folder> <language> <analyzer preset> <phrase>.
// The conf folder holds one sub-folder per language (stopwords.txt, _synonyms_nohyphen.txt, ...).
using ICDTextAnalyzers;

if (args.Length != 4)
{
    Console.WriteLine("usage: TokenizeExample <conf folder> <language> <preset> \"<phrase>\"");
    return 1;
}
var repository = new AnalyzerResourcesRepository();
await repository.InitializeAsync(Path.GetFullPath(args[0]), null, args[1]);
var tokens = repository.TokenizeWithTokenLocations(args[3], args[2]);
foreach (var token in tokens.TokensList)
    Console.WriteLine($"{token.Start,4} {token.Length,3}  {token.Token}");
return 0;
