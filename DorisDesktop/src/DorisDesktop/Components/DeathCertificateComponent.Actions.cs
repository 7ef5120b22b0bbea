/*
 * Holds the actions of the death certificate Blazor component: copying form state into the flat
 * certificate record, deriving codes from text, saving, and running the rule engine. Save applies
 * UpdateFlat and then UpdatePreprocessing to the bound entity itself and persists it. Process
 * waits for the configuration, deep-clones the entity and applies the same two steps to the clone.
 * It then fills empty codes from the processed values, compiles the certificate and passes the
 * computed results back to the component. Helper methods turn stored code, URI and text strings
 * into Condition lists, filling in whichever of code or URI is missing.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;
using Radzen;
using Radzen.Blazor;
using System.Timers;
using Microsoft.JSInterop;
using DorisRuleEngine.DeathCertificate;
using DorisRuleEngine.DeathCertificate.Standard;
using System.Linq;

using Expressions.DurationNS;
using OCT.PostCoordination;
using OCT.LinearizationsNS;
using System.Text.RegularExpressions;
using DorisLocalDb;


namespace DorisDesktop.Components
{
    public partial class DeathCertificateComponent : ComponentBase
    {



        /// <summary>
        /// Writes the component's current state into dcf, which is either the bound entity (Save)
        /// or a clone of it (Process). Computed results come first, then the six cause lines, then
        /// the administrative fields.
        /// </summary>
        private void UpdateFlat(DeathCertificateFlat dcf)
        {
            dcf.UnderlyingCauseOfDeathComputed = this.UnderlyingCauseOfDeathComputed;

            dcf.ClusterUnderlyingCauseOfDeathComputed = this.ClusterUnderlyingCauseOfDeathComputed;

            dcf.Errors = this.Errors;

            dcf.Warnings = this.Warnings;

            dcf.Report = this.Report;

            // Each line's conditions become three parallel comma-separated strings, in the same
            // order, so the nth item of the code, URI and interval strings describes the same
            // condition. For example, two conditions with codes X and Y give "X,Y". A null list
            // gives "", and so does an empty one.
            dcf.CauseOfDeathCodeA = ConditionsA!=null  ?  string.Join(",", ConditionsA.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIA = ConditionsA != null ? string.Join(",", ConditionsA.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalA = ConditionsA != null ? string.Join(",", ConditionsA.Select(c => c.Interval)) : "";
            // The free text is read from TheDeathCertificateEntity rather than from the condition
            // list. In Process, the clone therefore receives the entity's current text.
            dcf.CauseOfDeathTextA = TheDeathCertificateEntity.CauseOfDeathTextA;


            dcf.CauseOfDeathCodeB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextB = TheDeathCertificateEntity.CauseOfDeathTextB;

            dcf.CauseOfDeathCodeC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextC = TheDeathCertificateEntity.CauseOfDeathTextC;

            dcf.CauseOfDeathCodeD = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURID = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalD = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextD = TheDeathCertificateEntity.CauseOfDeathTextD;

            dcf.CauseOfDeathCodeE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextE = TheDeathCertificateEntity.CauseOfDeathTextE;

            // Part 2 has no interval field of its own, so each code and each URI is merged with
            // its interval through Duration.GetConditionWithDuration before joining.
            dcf.CauseOfDeathCodePart2 = ConditionsP2 != null ? string.Join(",", ConditionsP2.Select(p2 => Duration.GetConditionWithDuration(p2.Code, p2.Interval))) : "";
            dcf.CauseOfDeathURIPart2 = ConditionsP2 != null ? string.Join(",", ConditionsP2.Select(p2 => Duration.GetConditionWithDuration(p2.LinearizationURI, p2.Interval))) : "";
            dcf.CauseOfDeathTextPart2 = TheDeathCertificateEntity.CauseOfDeathTextPart2; 


            // The stored sex is kept only when it does not parse and the form shows -1. In every
            // other case sexValue is written as its number text.
            if (AdministrativeData.ParseSex(dcf.Sex) == null && sexValue == -1)
            {
            }
            else
            {
                dcf.Sex = sexValue.ToString();
            }
            // Dates are stored as yyyy-MM-dd. A null date leaves the value already in dcf
            // unchanged instead of clearing it.
            if (DateBirth != null)
            {
                dcf.DateBirth = DateBirth.Value.ToString("yyyy-MM-dd");
            }
            if (DateDeath != null)
            {
                dcf.DateDeath = DateDeath.Value.ToString("yyyy-MM-dd");

            }
            // The stored estimated age is compared with the form's value and type, and the
            // conversion runs only when either one differs or no age is stored. A negative value
            // or an empty type skips this step.
            if (EstimatedAgeValue != null && EstimatedAgeValue >= 0 && EstimatedAgeType != null && EstimatedAgeType != "")
            {
                if (string.IsNullOrEmpty(dcf.EstimatedAge) || EstimatedAgeValue != Utils.DurationFromStandardGetValue(dcf.EstimatedAge) || EstimatedAgeType != Utils.DurationFromStandardGetType(dcf.EstimatedAge))
                {
                    dcf.EstimatedAge = Utils.DurationToStandard(EstimatedAgeValue.Value, EstimatedAgeType);
                }
            }
            // -1 is the "not selected" value for these choice fields and is stored as an empty
            // string. Any other value is stored as its number text. The same pattern repeats for
            // the fields below.
            if (MannerOfDeath == -1)
            {
                dcf.MannerOfDeath = "";
            }
            else
            {
                dcf.MannerOfDeath = MannerOfDeath.ToString();
            }
            
            // As with the birth and death dates, a null date keeps the previously stored value.
            if (MannerOfDeathDateOfExternalCauseOrPoisoning != null)
            {
                dcf.MannerOfDeathDateOfExternalCauseOrPoisoning = MannerOfDeathDateOfExternalCauseOrPoisoning.Value.ToString("yyyy-MM-dd");
            }
            
                // The description is copied as is, so null or empty text overwrites whatever was
                // stored.
                dcf.MannerOfDeathDescriptionExternalCause = MannerOfDeathDescriptionExternalCause;
            
            if (MannerOfDeathPlaceOfOccuranceExternalCause == -1)
            {
                dcf.MannerOfDeathPlaceOfOccuranceExternalCause = "";
            }
            else
            {
                dcf.MannerOfDeathPlaceOfOccuranceExternalCause = MannerOfDeathPlaceOfOccuranceExternalCause.ToString();
            }
            
            if (SurgeryWasPerformed == -1)
            {
                dcf.SurgeryWasPerformed = "";
            }
            else
            {
                dcf.SurgeryWasPerformed = SurgeryWasPerformed.ToString();
            }
            if (SurgeryDate != null)
            {
                dcf.SurgeryDate = SurgeryDate.Value.ToString("yyyy-MM-dd");
            }
            
                dcf.SurgeryReason = SurgeryReason;
            
            if (AutopsyWasRequested == -1)
            {
                dcf.AutopsyWasRequested = "";
            }
            else
            {
                dcf.AutopsyWasRequested = AutopsyWasRequested.ToString();
            }
            if (AutopsyFindings == -1)
            {
                dcf.AutopsyFindings = "";
            }
            else
            {
                dcf.AutopsyFindings = AutopsyFindings.ToString();
            }
            if (FetalOrInfantDeathMultiplePregnancy == -1)
            {
                dcf.FetalOrInfantDeathMultiplePregnancy = "";
            }
            else
            {
                dcf.FetalOrInfantDeathMultiplePregnancy = FetalOrInfantDeathMultiplePregnancy.ToString();
            }
            if (FetalOrInfantDeathStillborn == -1)
            {
                dcf.FetalOrInfantDeathStillborn = "";
            }
            else
            {
                dcf.FetalOrInfantDeathStillborn = FetalOrInfantDeathStillborn.ToString();
            }
            // These four fields are written with ToString without the -1 check used above, so
            // whatever they hold is stored as its text.
            dcf.FetalOrInfantDeathDeathWithin24h = FetalOrInfantDeathDeathWithin24h.ToString();
            dcf.FetalOrInfantDeathBirthWeight = FetalOrInfantDeathBirthWeight.ToString();
            dcf.FetalOrInfantDeathPregnancyWeeks = FetalOrInfantDeathPregnancyWeeks.ToString();
            dcf.FetalOrInfantDeathAgeMother = FetalOrInfantDeathAgeMother.ToString();
            
                dcf.FetalOrInfantDeathPerinatalDescription = FetalOrInfantDeathPerinatalDescription;
                     
                if (MaternalDeathWasPregnant == -1)
                {
                    dcf.MaternalDeathWasPregnant = "";
                }
                else
                {
                    dcf.MaternalDeathWasPregnant = MaternalDeathWasPregnant.ToString();
                }
            if (MaternalDeathTimeFromPregnancy == -1)
            {
                dcf.MaternalDeathTimeFromPregnancy = "";
            }
            else
            {
                dcf.MaternalDeathTimeFromPregnancy = MaternalDeathTimeFromPregnancy.ToString();
            }
            if (MaternalDeathPregnancyContribute == -1)
            {
                dcf.MaternalDeathPregnancyContribute = "";
            }
            else
            {
                dcf.MaternalDeathPregnancyContribute = MaternalDeathPregnancyContribute.ToString();
            }

        }



        /// <summary>
        /// Converts the flat entity to the engine's standard form and lets the text-to-code
        /// converter add codes from the textual fields in the configured language. It stores the
        /// result as the entity's processed Part 1 and Part 2 fields, sets the text-match issue
        /// flag and marks the entity edited.
        /// </summary>
        private void UpdatePreprocessing(DeathCertificateEntity entity)
        {
            DeathCertificateStandard dc = DeathCertificateFlat.FromDeathCertificateFlat(entity, TheDorisConfig.TheDorisEngine.EngineSupport);

            // The converter's result is read back from dc on the next line.
            TheDorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dc, TheDorisConfig.TheLanguage);

            entity.UpdateProcessedPart1andPart2(dc);

            entity.SetTextMatchHasIssuesField();

            entity.Edited = true;

            // The provider flag only ever changes from false to true here. Only the Part 1 code
            // fields A to E are checked; the Part 2 code is not.
            if(!DbDCProvider.ContainsCodedData)
            {
                if (!String.IsNullOrEmpty(entity.CauseOfDeathCodeA) ||
                    !String.IsNullOrEmpty(entity.CauseOfDeathCodeB) ||
                    !String.IsNullOrEmpty(entity.CauseOfDeathCodeC) ||
                    !String.IsNullOrEmpty(entity.CauseOfDeathCodeD) ||
                    !String.IsNullOrEmpty(entity.CauseOfDeathCodeE) )
                {
                    DbDCProvider.ContainsCodedData = true;
                }
            }

            this.SetPreprocessed(entity);
        }

        /// <summary>
        /// Each handler replaces the whole list reference for its line. UpdateFlat reads these
        /// lists only when Save or Process runs.
        /// </summary>
        private void OnConditionsAChanged(List<Condition> updatedModel)
        {
            this.ConditionsA = updatedModel;
        }

        private void OnConditionsBChanged(List<Condition> updatedModel)
        {
            this.ConditionsB = updatedModel;
        }

        private void OnConditionsCChanged(List<Condition> updatedModel)
        {
            this.ConditionsC = updatedModel;
        }

        private void OnConditionsDChanged(List<Condition> updatedModel)
        {
            this.ConditionsD = updatedModel;
        }

        private void OnConditionsEChanged(List<Condition> updatedModel)
        {
            this.ConditionsE = updatedModel;
        }

        private void OnConditionsP2Changed(List<Condition> updatedModel)
        {
            this.ConditionsP2 = updatedModel;
        }

        /// <summary>
        /// Looks up the text in the configured language and appends add unchanged. For example,
        /// L("Save", ":") returns the translation followed by ":".
        /// </summary>
        public string L(string text, string add = "")
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage) + add;
        }

        /// <summary>
        /// The lazy pattern makes each pair of double asterisks its own span. "**a** and **b**"
        /// becomes "&lt;strong&gt;a&lt;/strong&gt; and &lt;strong&gt;b&lt;/strong&gt;" rather than
        /// one span. An unmatched ** stays as is, and because . does not match a newline, bold text
        /// spanning lines is not converted.
        /// </summary>
        private static MarkupString ConvertBoldMarkdownToHtml(string markdown)
        {
            // Pattern to find text within double asterisks
            string pattern = @"\*\*(.*?)\*\*";
            // Replacement with <strong> tags
            string replacement = "<strong>$1</strong>";

            // Replace Markdown bold syntax with HTML bold tags
            string htmlContent = Regex.Replace(markdown, pattern, replacement);
            return new MarkupString(htmlContent);
        }

        private void sexChanged(object value)
        {
            // The value is unboxed as int?, so a value of another type would throw. A null value
            // yields "" through ToString, the same as -1.
            var intValue = (int?)value;
            if (intValue == -1)
            {
                TheDeathCertificateEntity.Sex = "";
            }
            else
            {
            TheDeathCertificateEntity.Sex = intValue.ToString();        
                
            }
        }
        /// <summary>
        /// These change handlers have empty bodies. Form values reach the record only when
        /// UpdateFlat runs during Save or Process.
        /// </summary>
        private void AgeChanged(DateTime? value)
        {

        }

        private void EstimatedAgeChanged()
        {
           
        }

        private void MannerOfDeathChanged()
        {


        }

        private void SurgeryChanged()
        {
        }
        private void AutopsyChanged()
        {
        }

        private void FetalOrInfantDeathChanged()
        {
        }

        private void MaternalDeathChanged()
        {
        }

        /// <summary>
        /// Builds a Line from the stored strings and drops conditions that have neither a code nor
        /// a URI. For each remaining condition it fills the missing one through GetCode or GetUri,
        /// changing the Condition objects in place. GetCode returns "" when a lookup fails, so a
        /// condition can still lack one of the two.
        /// </summary>
        public List<Condition> GetConditions(string Code,string LinearizationURI,string Text, string Interval)
        {
            Line l = new Line(Code, LinearizationURI, Text, Interval);


            List<Condition> conditions = l.Conditions;
            conditions = conditions.Where(c=>!String.IsNullOrEmpty(c.Code) || !String.IsNullOrEmpty(c.LinearizationURI)).ToList();

            foreach (Condition c in conditions)
            {
                if (String.IsNullOrEmpty(c.Code))
                {
                    c.Code = GetCode(c.LinearizationURI);
                }
                if (String.IsNullOrEmpty(c.LinearizationURI))
                {
                    c.LinearizationURI = GetUri(c.Code);
                }
            }
            return conditions;
        }
        /// <summary>
        /// Same filtering and filling as GetConditions, but Part 2 has no interval argument and the
        /// conditions are added through AddConditions on an empty Line.
        /// </summary>
        public List<Condition> GetConditionsP2(string Code, string LinearizationURI, string Text)
        {
            Line l = new Line();
            l.AddConditions(Code, LinearizationURI, Text);


            l.Conditions = l.Conditions.Where(c => !String.IsNullOrEmpty(c.Code) || !String.IsNullOrEmpty(c.LinearizationURI)).ToList();

            foreach (Condition c in l.Conditions)
            {
                if (String.IsNullOrEmpty(c.Code))
                {
                    c.Code = GetCode(c.LinearizationURI);
                }
                if (String.IsNullOrEmpty(c.LinearizationURI))
                {
                    c.LinearizationURI = GetUri(c.Code);
                }
            }
            return l.Conditions;

        }

        public void SwitchModify()
        {
            // Flips the flag on each call, so two calls restore the original state.
            this.IsSaveDisabled = !this.IsSaveDisabled;
        }


        /// <summary>
        /// UpdateFlat must run before UpdatePreprocessing, because preprocessing reads the codes
        /// and text that UpdateFlat has just written. OnParametersSet is then called with the
        /// updated entity. A provider status of Changed is reset to Imported before the record is
        /// persisted.
        /// </summary>
        public async Task Save()
        {
            UpdateFlat(TheDeathCertificateEntity);
            UpdatePreprocessing(TheDeathCertificateEntity);

            OnParametersSet(TheDeathCertificateEntity);
            if (DbDCProvider.ProcessingStatus == ProcessingStatusEnum.Changed)
            {
                DbDCProvider.ProcessingStatus = ProcessingStatusEnum.Imported;
            }
            await SaveToDatabaseAsync();

        }

        /// <summary>
        /// Shows the saved label and starts a 2.5 second timer that hides it again and clears
        /// MessageColor. The method contains no await and returns once the timer is started.
        /// </summary>
        public async Task Saved() 
        {
            this.ShowSavedLabel = true;
            this.StateHasChanged();
            System.Timers.Timer timer = new System.Timers.Timer(2500); // Set timer for 2.5 seconds
            timer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                
                this.ShowSavedLabel = false;
                this.MessageColor = "";
                timer.Stop(); // Stop the timer once the message is hidden
                // Elapsed runs on a thread-pool thread, so the re-render is routed through
                // InvokeAsync onto the component's dispatcher.
                InvokeAsync(StateHasChanged);


            };
            timer.Start();
        }

        public async Task Process()
        {
            this.IsProcessing = true;
            // Preprocessing, the conversion and Compile need the configuration to be fully loaded,
            // so the method waits for it first. Without this wait, Process called during startup
            // would run against an uninitialized engine.
            await CheckAndWaitForDorisConfigInitialization();
            // The engine works on a deep clone, so preprocessing and the processed-code fill-in do
            // not change the displayed entity. UpdatePreprocessing still sets the provider's
            // coded-data flag and calls SetPreprocessed with the clone.
            DeathCertificateEntity dcf = Utils.DeepClone(TheDeathCertificateEntity);
            UpdateFlat(dcf);
            UpdatePreprocessing(dcf);
            // Gives the engine the codes and URIs derived from text wherever the user entered
            // none.
            this.AddFromProcessedIfEmpty(dcf);
            DeathCertificateStandard dcs = DeathCertificateFlat.FromDeathCertificateFlat(dcf, TheDorisConfig.TheDorisEngine.EngineSupport);

            TheDorisConfig.TheDorisEngine.Compile(dcs, true, false, true, null, true);

            // The computed values are copied into the clone first and only then handed to the
            // component through UpdateComputed.
            dcf.UpdateComputedValues(dcs);
            UpdateComputed(dcf);
            UpdateUCTitle();

            this.IsProcessing = false;
        }

        /// <summary>
        /// Each of the twelve code and URI fields is checked on its own. A line that has a code but
        /// no URI receives only the processed URI, and its own code stays.
        /// </summary>
        private void AddFromProcessedIfEmpty(DeathCertificateFlat dcf)
        {
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodeA))
            {
                dcf.CauseOfDeathCodeA = dcf.ProcessedCauseOfDeathCodeA;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodeB))
            {
                dcf.CauseOfDeathCodeB = dcf.ProcessedCauseOfDeathCodeB;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodeC))
            {
                dcf.CauseOfDeathCodeC = dcf.ProcessedCauseOfDeathCodeC;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodeD))
            {
                dcf.CauseOfDeathCodeD = dcf.ProcessedCauseOfDeathCodeD;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodeE))
            {
                dcf.CauseOfDeathCodeE = dcf.ProcessedCauseOfDeathCodeE;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathCodePart2))
            {
                dcf.CauseOfDeathCodePart2 = dcf.ProcessedCauseOfDeathCodePart2;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURIA))
            {
                dcf.CauseOfDeathURIA = dcf.ProcessedCauseOfDeathURIA;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURIB))
            {
                dcf.CauseOfDeathURIB = dcf.ProcessedCauseOfDeathURIB;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURIC))
            {
                dcf.CauseOfDeathURIC = dcf.ProcessedCauseOfDeathURIC;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURID))
            {
                dcf.CauseOfDeathURID = dcf.ProcessedCauseOfDeathURID;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURIE))
            {
                dcf.CauseOfDeathURIE = dcf.ProcessedCauseOfDeathURIE;
            }
            if (String.IsNullOrEmpty(dcf.CauseOfDeathURIPart2))
            {
                dcf.CauseOfDeathURIPart2 = dcf.ProcessedCauseOfDeathURIPart2;
            }
        }

        /// <summary>
        /// Polls every 500 ms with no timeout and returns at once when the configuration is already
        /// initialized.
        /// </summary>
        private async Task CheckAndWaitForDorisConfigInitialization()
        {
            while (!TheDorisConfig.Initialized)
            {
                await Task.Delay(500); // Check every 500 ms
            }
        }

        /// <summary>
        /// Returns the label of a possibly postcoordinated code in the configured language. A null
        /// code, an error result or any exception gives "". An empty string is not filtered before
        /// the lookup.
        /// </summary>
        public string GetTitle(string code)
        {
            if (code == null) { return ""; }
            try
            {
                PostcoordinationCodeSetResult pcset = PostcoordinationCodeSet.CreateFromCode(TheDorisConfig.MMS, code, true);
                

                if (pcset.Error) { return "";  }
                else
                    {
                    return pcset.PCCS.GetLabel(TheDorisConfig.TheLanguage);
                    }
                
                
            }
            catch(Exception e) 
                { return ""; }            
        }

        /// <summary>
        /// Takes a linearization URI and returns its code string, or "" on empty input, error or
        /// exception.
        /// </summary>
        public string GetCode(string linearizationUri)
        {
            if (String.IsNullOrEmpty(linearizationUri)) { return ""; }
            try
            {
                string fixedUri = linearizationUri;
                if (fixedUri.Contains("mms/unspecified")) { fixedUri = fixedUri.Replace("mms/unspecified","unspecified"); }
                if (fixedUri.Contains("http://id.who.int/icd/entity/")) { fixedUri = fixedUri.Replace("http://id.who.int/icd/entity/", "http://id.who.int/icd/release/11/mms/"); }
                if (String.IsNullOrEmpty(fixedUri)) { fixedUri = linearizationUri; }

                PostcoordinationCodeSetResult pcset = PostcoordinationCodeSet.CreateFromLinUri(TheDorisConfig.MMS, fixedUri, true);

                if (pcset.Error) { return ""; }
                else 
                { return pcset.PCCS.GetTheCodeString(false); }

                
            }
            catch (Exception e)
            { return ""; }
        }

    }
}
