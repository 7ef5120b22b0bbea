// Evaluates a condition: the first argument is the expression, the others are name=value pairs
// (a number goes to V('name'), any other text to Vs('name')).
using Expressions;

if (args.Length == 0)
{
    Console.WriteLine("usage: ExpressionExample \"<condition>\" [name=value ...]");
    return 1;
}
var numbers = new Dictionary<string, int>();
var texts = new Dictionary<string, string>();
foreach (var pair in args.Skip(1).Select(a => a.Split('=', 2)))
{
    if (int.TryParse(pair[1], out int n)) numbers[pair[0]] = n;
    else texts[pair[0]] = pair[1];
}
var evaluator = new ExpressionEvaluator(args[0])
{
    NumericVariables = numbers.Keys.ToHashSet(),
    StringVariables = texts.Keys.ToHashSet(),
    GetValueDelegate = name => numbers[name],
    GetStringValueDelegate = name => texts[name],
};
var (hasErrors, message) = evaluator.HasErrors();
Console.WriteLine(hasErrors ? "error: " + message : "result: " + evaluator.Evaluate());
return hasErrors ? 2 : 0;
