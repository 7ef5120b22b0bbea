/*
 * Checks `ExpressionEvaluator`, which evaluates boolean conditions over numeric variables read
 * with `V('name')`, string variables read with `Vs('name')` and `CompareDurations`. `HasErrors`
 * returns a flag and a message for expressions that do not parse, are not boolean or use
 * undeclared names. `Duration` is tested for ISO 8601 parsing, normalising, comparing, date
 * intervals and ages, and for Part 2 strings of the form "code (duration)".
 */
using Expressions;
using Expressions.DurationNS;

namespace Libraries.Tests;

public class ExpressionTests
{
    /// <summary>
    /// Only `age` and `sex` are declared, and the delegates return 20 and "F" for them. Any other
    /// name gives 0 or null, but an undeclared name is already caught by `HasErrors`.
    /// </summary>
    private static ExpressionEvaluator Evaluator(string expression) => new(expression)
    {
        NumericVariables = new() { "age" },
        StringVariables = new() { "sex" },
        GetValueDelegate = name => name == "age" ? 20 : 0,
        GetStringValueDelegate = name => name == "sex" ? "F" : null,
    };

    [Fact]
    public void ConditionWithVariablesAndDurationsEvaluates()
    {
        // `CompareDurations` returns 1 when the first duration is longer: `P2Y` is longer than
        // `P18M`.
        var e = Evaluator("V('age') >= 18 && Vs('sex') == 'F' && CompareDurations('P2Y', 'P18M') == 1");
        Assert.False(e.HasErrors().HasErrors);
        Assert.True(e.Evaluate());
        Assert.False(Evaluator("V('age') < 18").Evaluate());
    }

    /// <summary>
    /// Each row pairs a faulty expression with part of its expected message. A bare variable name
    /// without `V('...')` is refused.
    /// </summary>
    [Theory]
    [InlineData("V('age') >= ", "could not parse")]
    [InlineData("V('age') + 1", "not a boolean expression")]
    [InlineData("V('weight') > 1", "Variable weight is not defined")]
    [InlineData("Vs('name') == 'x'", "String variable name is not defined")]
    [InlineData("age > 1", "Use variable in the V('varName') syntax")]
    [InlineData("CompareDurations('2Y', 'P1Y') == 1", "Parameter 2Y should be a valid ISO Duration")]
    public void HasErrorsReportsTheFault(string expression, string message)
    {
        var (hasErrors, error) = Evaluator(expression).HasErrors();
        Assert.True(hasErrors);
        Assert.Contains(message, error);
    }
}

public class DurationTests
{
    [Fact]
    public void ParsesNormalisesAndPrints()
    {
        var d = new Duration("P1Y14M2DT90M", out var error);
        Assert.Null(error);
        // Trace: 14M carries into 1Y2M, making 2Y2M in all. After the `T`, "M" means minutes, so
        // 90M becomes 1H30M.
        Assert.Equal("P2Y2M2DT1H30M", d.ToString());
        // 6 weeks is 42 days, which prints as one month, one week and 5 days.
        Assert.Equal("P1M1W5D", new Duration("P6W").ToString());
        // The invalid strings are: `P` is missing, a second `P` appears, units are out of order (D
        // before Y), seconds come without `T`, and an unknown unit is used. Each sets the out
        // error.
        new Duration("1Y", out var e1);
        Assert.NotNull(e1);
        new Duration("P1YP", out var e2);
        Assert.NotNull(e2);
        new Duration("P1D1Y", out var e3);
        Assert.NotNull(e3);
        new Duration("P5S", out var e4);
        Assert.NotNull(e4);
        new Duration("P3X", out var e5);
        Assert.NotNull(e5);
    }

    [Fact]
    public void ComparesAndOrders()
    {
        Assert.Equal(1, Duration.Compare(new Duration("P2Y"), new Duration("P18M")));
        Assert.Equal(-1, Duration.Compare(new Duration("P3D"), new Duration("P1W")));
        Assert.Equal(0, Duration.Compare(new Duration("P12M"), new Duration("P1Y")));
        // An empty duration makes `Compare` return 9 instead of -1, 0 or 1.
        Assert.Equal(9, Duration.Compare(new Duration(""), new Duration("P1Y")));
        Assert.True(new Duration("P2D").BeforeDuration(new Duration("P3D")));
        Assert.True(new Duration("P1Y").AfterOrEqualDuration(new Duration("P1Y")));
        // Because of that 9, an empty duration is neither before nor equal to `P1Y`.
        Assert.False(new Duration("").BeforeOrEqualDuration(new Duration("P1Y")));
    }

    [Fact]
    public void IntervalsAndAgesBetweenDates()
    {
        Assert.Equal("P1Y1M5D", Duration.GetInterval("2021-01-01", "2022-02-05"));
        Assert.Equal("PT6H", Duration.GetInterval("2020-01-01T00:00", "2020-01-01T06:00"));
        // Only full years count: one day before the 20th birthday the age is 19.
        Assert.Equal(19, Duration.GetAge("2000-06-10", "2020-06-09"));
        Assert.Equal(20, Duration.GetAge("2000-06-10", "2020-06-10"));
        Assert.True(Duration.IsValidInterval("2000-01-01", "2001-01-01"));
        // An end date before the start date is not a valid interval.
        Assert.False(Duration.IsValidInterval("2001-01-01", "2000-01-01"));
    }

    [Fact]
    public void Part2ConditionWithDuration()
    {
        Assert.True(Duration.HasConditionDuration("BA00 (P2Y)"));
        Assert.False(Duration.HasConditionDuration("BA00"));
        // Spaces inside the parentheses are allowed.
        Assert.Equal("P2Y", Duration.GetDurationFromPart2Condition("BA00 ( P2Y )"));
        Assert.Equal("BA00", Duration.GetCleanConditionFromPart2ConditionDuration("BA00 (P2Y)"));
        Assert.Equal("BA00", Duration.GetCleanConditionFromPart2ConditionDuration(" BA00 "));
        Assert.Equal("BA00 (P2Y)", Duration.GetConditionWithDuration("BA00", "P2Y"));
        // An empty duration gives the trimmed bare code with no parentheses.
        Assert.Equal("BA00", Duration.GetConditionWithDuration("BA00 ", ""));
    }
}
