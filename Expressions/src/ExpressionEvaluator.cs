using System;
using System.Collections.Generic;
using System.Linq;
using Expressions.DurationNS;
using NCalc;

namespace Expressions
{
    /// <summary>
    /// given a boolean expression, evaluates that expression to true or false. Used to evaluate execution conditions(i.e. ${V('WBC') < 10} ).
    /// may contain functions that retrieve various numeric or textual variables from the execution context.
    /// this class will need to be subclassed in the client and the key methods are going to be overriden.
    /// </summary>
    public class ExpressionEvaluator
    {
        private string theExpressionString;
        /// <summary>
        /// When true, V() and Vs() reject any name not registered in NumericVariables or
        /// StringVariables; subclasses can turn this off to accept any name.
        /// </summary>
        public virtual bool CheckVariables => true;

        private NCalc.Expression TheExpression { get; set; }
        public HashSet<string> NumericVariables { get; set; } = new HashSet<string>();
        public HashSet<string> StringVariables { get; set; } = new HashSet<string>();
        /// <summary>
        /// Default returns a fixed number so expressions can be evaluated before a real context is
        /// attached; replace it before relying on results.
        /// </summary>
        public Func<string, int> GetValueDelegate { get; set; } = (s) => 888; //this method will be overriden or pointed to context variables repository
        /// <summary>
        /// Default yields null for every name, so string comparisons against Vs() see null until
        /// this is replaced.
        /// </summary>
        public Func<string, string> GetStringValueDelegate { get; set; } = (s) => null; //this method will be overriden or pointed to context variables repository

        /// <summary>
        /// constructor. can validate various things about the expression string
        /// </summary>
        /// <param name="expressionString"></param>
        public ExpressionEvaluator(string expressionString)
        {
            theExpressionString = expressionString;
            TheExpression = new NCalc.Expression(expressionString);
            // Custom functions are resolved here; a name other than V, Vs or CompareDurations
            // falls through without setting a result.
            TheExpression.EvaluateFunction += delegate (string name, FunctionArgs args)
            {
                if (name == "V") //a function that should return a number from the context given its name
                {
                    if (args.Parameters.Length != 1)
                        throw new System.ArgumentException("V() function expects one parameter: the variable name ");
                    // The argument is evaluated first, so the name may itself be an expression,
                    // but it must produce a string or the cast throws.
                    var varName = (string)args.Parameters[0].Evaluate();
                    if (CheckVariables && !NumericVariables.Contains(varName))
                        throw new System.ArgumentException($"Variable {varName} is not defined. The defined numeric variables are {string.Join(",", NumericVariables)}");
                    // The numeric lookup happens on every evaluation, so the result reflects the
                    // context at the time Evaluate is called.
                    args.Result = GetValueDelegate(varName);
                }
                else if (name == "Vs") //a function that should return a string from the context given its name
                {
                    if (args.Parameters.Length != 1)
                        throw new System.ArgumentException("Vs() expects one parameter: the variable name");
                    var varName = (string)args.Parameters[0].Evaluate();
                    if (CheckVariables && !StringVariables.Contains(varName))
                        throw new System.ArgumentException($"String variable {varName} is not defined. The defined string variables are {string.Join(",", StringVariables)}");
                    args.Result = GetStringValueDelegate(varName);
                }
                else if (name == "CompareDurations") //a function that compares 2 ISO durations passed as arguments
                {
                    if (args.Parameters.Length != 2)
                        throw new System.ArgumentException("CompareDurations() function expects 2 parameters");
                    var firstDurationS = (string)args.Parameters[0].Evaluate();
                    var secondDurationS = (string)args.Parameters[1].Evaluate();
                    // Parsing uses the out-error constructor so a bad string raises an
                    // ArgumentException naming the offending value instead of yielding an empty
                    // duration.
                    var firstDurationObject = new Duration(firstDurationS, out FormatException errorOut1);
                    if (errorOut1 != null) throw new ArgumentException($"Parameter {firstDurationS} should be a valid ISO Duration.");
                    var secondDurationObject = new Duration(secondDurationS, out FormatException errorOut2);
                    if (errorOut2 != null) throw new ArgumentException($"Parameter {secondDurationS} should be a valid ISO Duration.");
                    // An empty or all-zero duration on either side makes Compare return 9, which
                    // the expression sees as an ordinary number.
                    args.Result = Duration.Compare(firstDurationObject, secondDurationObject); //returns 0 if the two durations are equal,-1 if the first duration is smaller and 1 if it is larger and 9 if ocurred a compare error
                }
            };
            // Bare identifiers always throw, so every variable must go through V() or Vs().
            TheExpression.EvaluateParameter += delegate (string name, ParameterArgs args)
                                               {
                                                   //our execution contexts do not allow this syntax - so it just doesnt work
                                                   throw new System.ArgumentException("Use variable in the V('varName') syntax");
                                               };
        }

        /// <summary>
        /// returns true if the expression has errors.
        /// </summary>
        public (bool HasErrors, string ErrorMessage) HasErrors()
        {
            if (TheExpression.HasErrors())
                return (true, $"could not parse the expression '{theExpressionString}'");
            try
            {
                // Evaluating once here calls the delegates and checks that the result is a bool;
                // a numeric result is not.
                var theResult = TheExpression.Evaluate(); //here is a way to ensure it is a boolean expression
                if (!(theResult is bool))
                    return (true, $"the expression '{theExpressionString}' is not a boolean expression");
            }
            catch (Exception ex)
            {
                // Any exception thrown while evaluating, such as a bad argument to V(), Vs() or
                // CompareDurations, is passed through with its own message.
                return (true, ex.Message);
            }
            return (false, "");
        }

        public bool Evaluate()
        {
            return (bool)TheExpression.Evaluate();
        }
    }
}
