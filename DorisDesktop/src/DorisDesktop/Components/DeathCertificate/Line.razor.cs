/*
 * Renders one certificate line as a Blazor component: a row of code chips for the bound condition
 * list, an optional row of automatically derived codes, a text box with an Add button for new
 * codes, and a value/unit pair that edits time intervals. Typed text is kept in currentInput;
 * Enter or Add runs AddCondition, which resolves the code against the configuration's MMS through
 * PostcoordinationCodeSet, appends it to _conditions and notifies the parent through
 * ConditionsChanged. Clicking a chip selects it, so the interval controls then edit only that
 * condition; with nothing selected they write one interval to every condition. CondSelected,
 * IntervalVal and IntervalType are shared state that the selection, update and render methods all
 * read and write.
 */
using System.Linq.Expressions;
using DorisConfig;
using DorisRuleEngine;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OCT.PostCoordination;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Components.DeathCertificate;

public class Line : ComponentBase
{
    /// <summary>
    /// Cleared on every key press and set when a code can't be added; the render shows the shaded
    /// error box only while this is non-empty.
    /// </summary>
    public string ErrorMessage { get; set; }

    [Parameter]
    public IDorisConfig TheDorisConfig { get; set; }

    [Parameter]
    public string Placeholder { get; set; }

    [Parameter]
    public string LineName { get; set; }

    [Parameter]
    public bool IsSaveDisabled { get; set; }

    /// <summary>
    /// AddCondition and RemoveItem change this list in place instead of replacing it, so the
    /// setter's change check never sees those edits and UpdateConditions raises the callback by
    /// hand.
    /// </summary>
    private List<Condition> _conditions;

    [Parameter]
    public List<Condition> Conditions
    {
        get => _conditions;
        set
        {
            // Reference comparison: the callback fires only when a different list instance
            // arrives, not when the same list comes back with new items. The returned task is not
            // awaited.
            if (_conditions != value)
            {
                _conditions = value;
                ConditionsChanged.InvokeAsync(_conditions);
            }
        }
    }

    [Parameter]
    public EventCallback<List<Condition>> ConditionsChanged { get; set; }

    [Parameter]
    public string Text { get; set; }

    /// <summary>
    /// Derived codes shown only when ShowProcessedData is true; the render enumerates this list
    /// directly then, so it must be non-null in that case.
    /// </summary>
    [Parameter]
    public List<Condition> ConditionsAuto { get; set; }

    [Parameter]
    public bool ShowProcessedData { get; set; }

    /// <summary>
    /// Hands the same list object back to the parent; called after every in-place change to the
    /// list or to its conditions' intervals.
    /// </summary>
    public void UpdateConditions()
    {
        ConditionsChanged.InvokeAsync(Conditions);
    }

    /// <summary>
    /// The chip whose interval the value/unit controls edit; null means the controls apply to the
    /// whole line.
    /// </summary>
    public Condition CondSelected { get; set; }

    /// <summary>
    /// These mirror the two interval controls; IntervalType holds a key of durationList such as
    /// "Days", not its translated label.
    /// </summary>
    public int? IntervalVal { get; set; } = null;
    public string IntervalType { get; set; } = null;

    /// <summary>
    /// Keys are what the drop-down stores in IntervalType; values are resource keys passed through
    /// L for display. The "null" entry is a real string that lets the user choose no unit, and
    /// every check of IntervalType treats "null" like a null reference.
    /// </summary>
    public Dictionary<string, string> durationList = new Dictionary<string, string>()
    {
        { "null", "" },
        { "Years", "DORIS_DC_IntervalTypeYears" },
        { "Months", "DORIS_DC_IntervalTypeMonths" },
        { "Weeks", "DORIS_DC_IntervalTypeWeeks" },
        { "Days", "DORIS_DC_IntervalTypeDays" },
        { "Hours", "DORIS_DC_IntervalTypeHours" },
        { "Minutes", "DORIS_DC_IntervalTypeMinutes" },
        { "Seconds", "DORIS_DC_IntervalTypeSeconds" },
        { "Unknown", "DORIS_DC_General_Unknown" }
    };

    /// <summary>
    /// On each parameter update, if all conditions share one non-null interval, the controls are
    /// loaded from it, split into number and unit by Utils; otherwise they keep what they already
    /// hold.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (CheckIntervalsAreSame(_conditions))
        {
            IntervalVal = Utils.DurationFromStandardGetValue(_conditions[0].Interval);
            IntervalType = Utils.DurationFromStandardGetType(_conditions[0].Interval);
        }
    }

    /// <summary>
    /// False for a null or empty list or when the first interval is null; otherwise true only if
    /// every interval equals the first by string equality, so intervals [x, x] give true and [x,
    /// null] give false.
    /// </summary>
    public bool CheckIntervalsAreSame(List<Condition> objects)
    {
        if (objects == null || !objects.Any() || objects.First().Interval == null)
        {
            return false;
        }

        return objects.All(x => x.Interval == objects.First().Interval);
    }

    /// <summary>
    /// Updated on each input event by the handler set up in BuildRenderTree, and emptied only after
    /// a successful add, so a rejected code stays in the box for correction.
    /// </summary>
    string currentInput = string.Empty;

    /// <summary>
    /// Runs for every key and clears the previous error first; both the main and keypad Enter keys
    /// submit.
    /// </summary>
    private void HandleKeyDown(KeyboardEventArgs e)
    {
        ErrorMessage = string.Empty;
        if (currentInput == string.Empty)
        {
            return;
        }

        if ((e.Code == "Enter") || (e.Code == "NumpadEnter"))
        {
            if (AddCondition())
            {
                currentInput = string.Empty;
            }
        }
    }

    private void AddButton()
    {
        if (currentInput == string.Empty)
        {
            return;
        }

        if (AddCondition())
        {
            currentInput = string.Empty;
        }
    }

    /// <summary>
    /// The code is trimmed and upper-cased before lookup. Returns false and sets ErrorMessage,
    /// leaving the list untouched, when MMS is missing, the lookup reports an error, or anything
    /// throws; on success the condition gets an id derived from the code's URI, a label in the
    /// configured language and, when the controls hold a valid value and unit, their interval.
    /// </summary>
    public bool AddCondition()
    {
        var newCondition = new Condition();
        newCondition.Code = currentInput.Trim().ToUpper();

        try
        {
            if (TheDorisConfig.MMS != null)
            {
                PostcoordinationCodeSetResult pccsResult = PostcoordinationCodeSet.CreateFromCode(TheDorisConfig.MMS, newCondition.Code);
                if (!pccsResult.Error)
                {
                    newCondition.LinearizationURI = ICD11Handler.UriToId(pccsResult.PCCS.GetTheURIString());

                    newCondition.Text = pccsResult.PCCS.GetLabel(TheDorisConfig.TheLanguage);

                    // The interval is attached only for a non-negative value with a real unit;
                    // with 3 and "Weeks", Utils.DurationToStandard(3, "Weeks") supplies the stored
                    // string.
                    if (IntervalVal != null && IntervalVal >= 0 && IntervalType != "null" && IntervalType != null)
                    {
                        newCondition.Interval = Utils.DurationToStandard((int)IntervalVal, IntervalType);
                    }
                }
                else
                {
                    // The resource text is used as a format string, with the entered code as its
                    // first argument.
                    ErrorMessage = string.Format(L("DORIS_RE_W_IV_LinearizationMMSNotFound"), newCondition.Code);
                    return false;
                }
            }
            else
            {
                ErrorMessage = L("DORIS_RE_E_ComputationalError");
                return false;
            }
        }
        catch (Exception)
        {
            // Any exception from the lookup, the label or the conversion is reported as a general
            // computational error instead of propagating.
            ErrorMessage = L("DORIS_RE_E_ComputationalError");
            return false;
        }

        // ConditionSelected(null) drops any selection and, unless all intervals agree, empties the
        // interval controls; it does nothing while saving is disabled.
        _conditions.Add(newCondition);
        ConditionSelected(null);
        UpdateConditions();
        return true;
    }

    /// <summary>
    /// The selection is dropped only when it points at the removed item, so the controls never go
    /// on editing a condition that left the list.
    /// </summary>
    private void RemoveItem(Condition cond)
    {
        _conditions.Remove(cond);
        if (CondSelected == cond)
        {
            ConditionSelected(null);
        }
        UpdateConditions();
    }

    /// <summary>
    /// Looks up a resource key in the configured language and appends add; every visible label and
    /// message goes through here.
    /// </summary>
    public string L(string text, string add = "")
    {
        return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage) + add;
    }

    /// <summary>
    /// Wired to the Change events of both interval controls: writes the current value and unit into
    /// the conditions, then notifies the parent.
    /// </summary>
    public void IntervalChanged()
    {
        UpdateInterval();
        UpdateConditions();
    }

    /// <summary>
    /// Unlike CheckIntervalsAreSame, a line whose intervals are all null counts as the same; false
    /// for an empty list, and Conditions must be non-null.
    /// </summary>
    public bool AllSameInterval()
    {
        return Conditions.Any() && Conditions.All(c => c.Interval == Conditions.First().Interval);
    }

    public bool NotAllSameInterval()
    {
        return !AllSameInterval();
    }

    /// <summary>
    /// Toggles: choosing the selected chip again, or passing null while nothing is selected,
    /// deselects. Ignored while saving is disabled and for conditions not in the list.
    /// </summary>
    public void ConditionSelected(Condition cond)
    {
        if (IsSaveDisabled)
        {
            return;
        }

        if (cond != null && Conditions.Contains(cond) == false)
        {
            return;
        }

        if (cond == CondSelected)
        {
            CondSelected = null;
            // After deselecting, the controls keep their values only when the whole line shares
            // one interval, so they go on showing that common interval.
            if (!Conditions.All(c => c.Interval == Conditions.First().Interval))
            {
                IntervalVal = null;
                IntervalType = null;
            }
        }
        else
        {
            CondSelected = cond;
            // A missing or empty interval on the chosen condition clears both controls instead of
            // leaving the previous condition's values in them.
            if (cond != null && cond.Interval != null && cond.Interval != "")
            {
                IntervalVal = Utils.DurationFromStandardGetValue(cond.Interval);
                IntervalType = Utils.DurationFromStandardGetType(cond.Interval);
            }
            else
            {
                IntervalVal = null;
                IntervalType = null;
            }
        }
    }

    /// <summary>
    /// With no selection writes to every condition, otherwise only to the selected one. A null or
    /// negative value, a missing unit or the "null" unit clears the interval; with no selection, 2
    /// and "Months" give each condition DurationToStandard(2, "Months").
    /// </summary>
    public void UpdateInterval()
    {
        if (CondSelected == null)
        {
            if (IntervalVal != null && IntervalVal >= 0 && IntervalType != null && IntervalType != "" && IntervalType != "null")
            {
                string interval = Utils.DurationToStandard((int)IntervalVal, IntervalType);
                foreach (Condition c in Conditions)
                {
                    c.Interval = interval;
                }
            }
            else
            {
                foreach (Condition c in Conditions)
                {
                    c.Interval = null;
                }
            }
        }
        else
        {
            if (IntervalVal != null && IntervalVal >= 0 && IntervalType != null && IntervalType != "" && IntervalType != "null")
            {
                CondSelected.Interval = Utils.DurationToStandard((int)IntervalVal, IntervalType);
            }
            else
            {
                if (CondSelected != null)
                {
                    CondSelected.Interval = null;
                }
            }
        }
    }

    /// <summary>
    /// Sequence numbers are constant per call site so Blazor's diff can match frames between
    /// renders; inside the loops the same numbers repeat for each item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenLabel>(0);
        builder.AddComponentParameter(1, "Text", Text);
        builder.AddComponentParameter(2, "class", "w-100");
        builder.AddComponentParameter(3, "Style", "margin-right: 1rem; vertical-align: central;");
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n\r\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "w-100 d-flex justify-content-between");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "w-100 d-flex justify-content-between");
        // Chips appear only when the line has conditions; each chip toggles its selection on click
        // and shows its label as a tooltip.
        if (_conditions != null && _conditions.Any())
        {
            builder.OpenElement(9, "div");
            foreach (Condition cond in _conditions)
            {
                builder.OpenElement(10, "a");
                builder.AddAttribute(11, "class", cond == CondSelected ? "btn btn-outline-primary rz-m-1 active" : "btn btn-outline-primary rz-m-1");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConditionSelected(cond)));
                builder.AddAttribute(13, "title", cond.Text);
                builder.AddContent(14, cond.Code);
                // A chip shows its own interval only when intervals differ across the line; a
                // shared interval is shown once at the right instead.
                if (cond.Interval != null && cond.Interval != "" && NotAllSameInterval())
                {
                    builder.OpenElement(15, "span");
                    builder.AddContent(16, " (");
                    builder.AddContent(17, cond.Interval);
                    builder.AddContent(18, ")");
                    builder.CloseElement();
                }
                // The remove icon is left out while saving is disabled, so no condition can be
                // removed then.
                if (!IsSaveDisabled)
                {
                    builder.OpenElement(19, "a");
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(cond)));
                    builder.AddAttribute(21, "Style", "margin-left: 1rem; vertical-align: central;");
                    builder.OpenComponent<RadzenIcon>(22);
                    builder.AddComponentParameter(23, "Icon", "close");
                    builder.AddComponentParameter(24, "IconColor", "var(--rz-info)");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(25, "div");
        // The interval string "GoodMatch" marks a derived code drawn with the success style, any
        // other gets the warning style; once the line has any entered condition, every derived
        // code turns grey and struck through with an overridden tooltip.
        if (ShowProcessedData)
        {
            foreach (Condition c in ConditionsAuto)
            {
                bool overridden = _conditions != null && _conditions.Any();
                if (c.Interval == "GoodMatch")
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "btn rz-m-1 " + (overridden ? "btn-secondary " : "btn-success"));
                    builder.AddAttribute(28, "style", overridden ? "text-decoration: line-through;" : "");
                    builder.AddAttribute(29, "title", overridden ? L("DORIS_UI_AutoCode_Overridden") : "");
                    builder.AddContent(30, c.Code);
                    builder.AddMarkupContent(31, "\r\n                            ");
                    builder.OpenElement(32, "span");
                    builder.AddContent(33, " (");
                    builder.AddContent(34, c.Interval);
                    builder.AddContent(35, ")");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (c.Interval != "GoodMatch")
                {
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "btn rz-m-1 " + (overridden ? "btn-secondary " : "btn-warning"));
                    builder.AddAttribute(38, "style", overridden ? "text-decoration: line-through;" : "");
                    builder.AddAttribute(39, "title", overridden ? L("DORIS_UI_AutoCode_Overridden") : "");
                    builder.AddContent(40, c.Code);
                    if (c.Interval != null && c.Interval != "")
                    {
                        builder.OpenElement(41, "span");
                        builder.AddContent(42, " (");
                        builder.AddContent(43, c.Interval);
                        builder.AddContent(44, ")");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // AllSameInterval is false for an empty list, so First() is reached only when there is at
        // least one condition.
        if (AllSameInterval() && _conditions.First().Interval != null)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "ml-auto");
            if (_conditions.First().Interval != null && _conditions.First().Interval != "")
            {
                builder.OpenElement(47, "span");
                builder.AddContent(48, "(");
                builder.AddContent(49, _conditions.First().Interval);
                builder.AddContent(50, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n\r\n");

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "d-flex w-100");
        builder.OpenComponent<RadzenTextBox>(54);
        builder.AddComponentParameter(55, "class", "flex-grow-1 me-2");
        builder.AddComponentParameter(56, "Placeholder", Placeholder);
        builder.AddComponentParameter(57, "onkeydown", new Action<KeyboardEventArgs>(HandleKeyDown));
        // The typed text is taken as it is entered, so that Enter finds it. The change event that
        // the browser sends after Enter carries the text just added, so it only re-renders the box.
        builder.AddComponentParameter(57, "oninput", new Action<ChangeEventArgs>(e => currentInput = (string)e.Value));
        builder.AddComponentParameter(58, "Disabled", IsSaveDisabled);
        builder.AddComponentParameter(59, "Value", currentInput);
        // The value is written only by the input handler above; this callback just re-renders so
        // the box shows currentInput.
        builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, StateHasChanged));
        builder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => currentInput));
        builder.CloseComponent();
        builder.AddMarkupContent(62, "\r\n    ");
        builder.OpenComponent<RadzenButton>(63);
        builder.AddComponentParameter(64, "class", "flex-shrink-0");
        builder.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(66, "Text", L("Add"));
        builder.AddComponentParameter(67, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButton));
        builder.AddComponentParameter(68, "Disabled", IsSaveDisabled);
        builder.CloseComponent();
        builder.CloseElement();

        // Shown only while ErrorMessage is non-empty, which lasts until the next key press or
        // successful add.
        if (ErrorMessage != null && ErrorMessage != "")
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "w-100");
            builder.AddAttribute(71, "style", "background-color:#fdd;");
            builder.OpenComponent<RadzenLabel>(72);
            builder.AddComponentParameter(73, "Text", ErrorMessage);
            builder.AddComponentParameter(74, "Style", "margin: 1rem; vertical-align: central;");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "style", "display: flex; justify-content: flex-end; flex-wrap: nowrap;");
        builder.AddAttribute(77, "class", "w-100");

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "style", "width: 180px; margin-left: 1rem;");
        builder.OpenComponent<RadzenLabel>(80);
        builder.AddComponentParameter(81, "Text", L("DORIS_DC_IntervalValue"));
        builder.AddComponentParameter(82, "Component", "NumericIntervalVal");
        builder.AddComponentParameter(83, "Style", "margin-right: 1rem; vertical-align: central;");
        builder.CloseComponent();
        builder.AddMarkupContent(84, "\r\n        ");
        // Min 0 keeps the value non-negative; ValueChanged stores the number, and Change then
        // applies it through IntervalChanged.
        builder.OpenComponent<RadzenNumeric<int?>>(85);
        builder.AddComponentParameter(86, "InputAttributes", new Dictionary<string, object> { { "aria-label", "enter value" } });
        builder.AddComponentParameter(87, "TextAlign", TextAlign.Right);
        builder.AddComponentParameter(88, "class", "rz-ml-2 w-100");
        builder.AddComponentParameter(89, "Min", (decimal?)0m);
        builder.AddComponentParameter(90, "Disabled", IsSaveDisabled);
        builder.AddComponentParameter(91, "Change", EventCallback.Factory.Create<int?>(this, IntervalChanged));
        builder.AddComponentParameter(92, "ShowUpDown", false);
        builder.AddComponentParameter(93, "Placeholder", L("DORIS_DC_AdministrativeDataEstimatedAgeValue"));
        builder.AddComponentParameter(94, "Name", "NumericIntervalVal");
        builder.AddComponentParameter(95, "Value", IntervalVal);
        builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => IntervalVal = value));
        builder.AddComponentParameter(97, "ValueExpression", (Expression<Func<int?>>)(() => IntervalVal));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n    ");

        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "style", "width: 180px; margin-left: 1rem;");
        builder.OpenComponent<RadzenLabel>(101);
        builder.AddComponentParameter(102, "Text", L("DORIS_DC_IntervalType"));
        builder.AddComponentParameter(103, "Component", "DropDownIntervalType");
        builder.AddComponentParameter(104, "Style", "margin-right: 1rem; vertical-align: central;");
        builder.CloseComponent();
        builder.AddMarkupContent(105, "\r\n        ");
        builder.OpenComponent<RadzenDropDown<string>>(106);
        builder.AddComponentParameter(107, "class", "rz-ml-2 w-100");
        // Rebuilt from durationList on each render: Value is the key and Text the translated
        // label, so IntervalType receives keys such as "Hours".
        builder.AddComponentParameter(108, "Data", durationList.Select(kv => new { Value = kv.Key, Text = L(kv.Value) }));
        builder.AddComponentParameter(109, "TextProperty", "Text");
        builder.AddComponentParameter(110, "ValueProperty", "Value");
        builder.AddComponentParameter(111, "Change", EventCallback.Factory.Create<object>(this, IntervalChanged));
        builder.AddComponentParameter(112, "Disabled", IsSaveDisabled);
        builder.AddComponentParameter(113, "Name", "DropDownIntervalType");
        builder.AddComponentParameter(114, "Value", IntervalType);
        builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IntervalType = value));
        builder.AddComponentParameter(116, "ValueExpression", (Expression<Func<string>>)(() => IntervalType));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
