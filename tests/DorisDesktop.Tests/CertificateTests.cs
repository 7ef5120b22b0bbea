/*
 * Tests the Line component of the certificate form and the whole DeathCertificateComponent against
 * the classification loaded by the fixture. A Line is rendered with the conditions list it edits,
 * so results are read straight from that list, and Type fills the code box and clicks Add. A
 * DispatchProxy config hides only the MMS getter, to show how the form behaves before the
 * classification is loaded. The last test saves through a processed dataset and reopens its
 * database file to see what was stored.
 */
using System.Reflection;
using Bunit;
using DorisDesktop.Components;
using DorisLocalDb;
using Condition = DorisRuleEngine.DeathCertificate.Standard.Condition;
using Line = DorisDesktop.Components.DeathCertificate.Line;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using OCT.Base;

namespace DorisDesktop.Tests;

[Collection("app")]
public class CertificateTests(AppFixture fixture)
{
    /// <summary>The app's config as the form sees it before the classification is loaded.</summary>
    public class NotLoadedConfig : DispatchProxy
    {
        /// <summary>
        /// The real config that every call except the MMS getter is passed to. Set it right after
        /// DispatchProxy.Create, which builds the proxy without arguments.
        /// </summary>
        public global::DorisConfig.IDorisConfig Loaded;
        /// <summary>
        /// Property getters arrive here as get_ methods, so only reading MMS yields null; every
        /// other call is invoked on Loaded by reflection.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "get_MMS" => null,
            _ => method.Invoke(Loaded, args),
        };
    }

    /// <summary>
    /// The component edits the conditions list it is given, so a test sees added codes in its own
    /// list.
    /// </summary>
    private IRenderedComponent<Line> RenderLine(BunitContext ctx, List<Condition> conditions, global::DorisConfig.IDorisConfig config = null) =>
        ctx.Render<Line>(p => p
            .Add(l => l.TheDorisConfig, config ?? fixture.Config)
            .Add(l => l.Conditions, conditions)
            .Add(l => l.ConditionsAuto, new List<Condition>())
            .Add(l => l.IsSaveDisabled, false)
            .Add(l => l.LineName, "C"));

    private static void Type(IRenderedComponent<Line> line, string code)
    {
        line.Find("input.rz-textbox").Input(code);
        // Single throws unless exactly one button mentions Add.
        line.FindAll("button").Single(b => b.TextContent.Contains("Add")).Click();
    }

    [Fact]
    public void AddConditionChecksTheCodeAgainstTheClassification()
    {
        using var ctx = fixture.Context();
        var conditions = new List<Condition>();
        var line = RenderLine(ctx, conditions);
        line.Instance.IntervalVal = 3;
        line.Instance.IntervalType = "Years";
        // The code is typed with spaces and in lower case yet stored as BA00. The interval 3 Years
        // becomes the duration P3Y, and the text and linearization URI come from the
        // classification.
        Type(line, " ba00 ");
        var added = Assert.Single(conditions);
        Assert.Equal(("BA00", "Essential hypertension", "P3Y", "http://id.who.int/icd/entity/1209640734"),
            (added.Code, added.Text, added.Interval, added.LinearizationURI));

        // Enter acts as ADD: the code is added once and the box empties, even after the change
        // event that the browser sends after Enter; an unknown code stays with its error.
        var box = line.Find("input.rz-textbox");
        box.Input("db94");
        // Enter after Input adds DB94. The Change the browser sends afterwards and a second Enter
        // on the emptied box must not add it again.
        box.KeyDown(new KeyboardEventArgs { Code = "Enter" });
        line.Find("input.rz-textbox").Change("db94");
        line.Find("input.rz-textbox").KeyDown(new KeyboardEventArgs { Code = "Enter" });
        Assert.Equal(["BA00", "DB94"], conditions.Select(c => c.Code));
        Assert.Equal("", line.Find("input.rz-textbox").GetAttribute("value"));

        // An unknown code is not added and stays in the box, so the user can correct it.
        Type(line, "ZZ99");
        Assert.Equal(2, conditions.Count);
        Assert.Contains("Code ZZ99 was not found", line.Markup);
        Assert.Equal("ZZ99", line.Find("input.rz-textbox").GetAttribute("value"));

        // A config whose MMS is null stands for a classification not yet loaded. Add then adds
        // nothing and shows the computational error.
        var proxy = DispatchProxy.Create<global::DorisConfig.IDorisConfig, NotLoadedConfig>();
        ((NotLoadedConfig)(object)proxy).Loaded = fixture.Config;
        var notLoaded = RenderLine(ctx, new List<Condition>(), proxy);
        Type(notLoaded, "BA00");
        Assert.Empty(notLoaded.Instance.Conditions);
        Assert.Contains("Computational error", notLoaded.Markup);
    }

    [Fact]
    public void IntervalsApplyToTheSelectedCodeOrTheWholeLine()
    {
        using var ctx = fixture.Context();
        var a = new Condition { Code = "BA00", Interval = "P1Y" };
        var b = new Condition { Code = "5A11", Interval = "P1Y" };
        var line = RenderLine(ctx, new List<Condition> { a, b }).Instance;
        // Both conditions hold P1Y, so the line shows 1 Years on render. A null list, or a list
        // whose intervals differ, counts as not the same.
        Assert.True(line.CheckIntervalsAreSame(line.Conditions));
        Assert.False(line.CheckIntervalsAreSame(null));
        Assert.False(line.CheckIntervalsAreSame(new List<Condition> { new(), a }));
        Assert.Equal((1, "Years"), (line.IntervalVal, line.IntervalType));

        // With a selected, the interval applies to a alone: 2 Weeks gives P2W while b keeps P1Y.
        line.ConditionSelected(a);
        line.IntervalVal = 2; line.IntervalType = "Weeks";
        line.UpdateInterval();
        Assert.Equal(("P2W", "P1Y"), (a.Interval, b.Interval));
        Assert.False(line.CheckIntervalsAreSame(line.Conditions));

        // Selecting the selected condition again clears the selection. 5 Days then goes to every
        // condition on the line as P5D, and the type "null" clears both intervals.
        line.ConditionSelected(a);
        Assert.Null(line.CondSelected);
        line.IntervalVal = 5; line.IntervalType = "Days";
        line.UpdateInterval();
        Assert.Equal(("P5D", "P5D"), (a.Interval, b.Interval));
        line.IntervalType = "null";
        line.UpdateInterval();
        Assert.Equal((null, null), (a.Interval, b.Interval));
    }

    [Fact]
    public async Task SaveStoresTheFormAndComputeDoesNot()
    {
        var provider = await fixture.ProcessedDataset("certificate");
        using var ctx = fixture.Context(provider);
        var entity = provider.GetDeathCertificateEntities().First(e => e.CertificateKey == "b");
        var form = ctx.Render<DeathCertificateComponent>(p => p.Add(c => c.TheDeathCertificateEntity, entity));
        // Certificate b comes from the import with no codes and rejected. Save stays disabled
        // until SwitchModify turns on editing.
        Assert.True(form.Instance.IsSaveDisabled);
        form.Instance.SwitchModify();

        // Compute works on a copy: the output shows, the record stays as it was.
        var line = form.FindComponents<Line>()[0];
        Type(line, "BA41");
        // Process computes BA41 as the underlying cause but leaves the entity's code A and Reject
        // as they were.
        await form.InvokeAsync(() => form.Instance.Process());
        Assert.Equal("BA41", form.Instance.UnderlyingCauseOfDeathComputed);
        Assert.Null(entity.CauseOfDeathCodeA);
        Assert.Equal("True", entity.Reject);

        form.Instance.EstimatedAgeValue = 50;
        form.Instance.EstimatedAgeType = "Years";
        await form.InvokeAsync(() => form.Instance.Save());
        Assert.True(entity.Edited);
        // A new provider reads the database file again, so the check sees what Save wrote to disk,
        // with 50 Years stored as P50Y.
        var reopened = new DbDeathCertificateProvider(fixture.Config);
        await reopened.OpenDorisDb(provider.DorisDbFullFileName);
        var stored = reopened.GetDeathCertificateEntities().First(e => e.CertificateKey == "b");
        Assert.Equal(("BA41", true, "P50Y"), (stored.CauseOfDeathCodeA, stored.Edited, stored.EstimatedAge));
        Assert.Contains("Saved", form.Markup);
    }
}
