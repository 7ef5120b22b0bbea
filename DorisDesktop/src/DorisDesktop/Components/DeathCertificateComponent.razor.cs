/*
 * Loads a stored death certificate into the typed, editable state of a Blazor component. Whenever
 * the framework sets parameters, the record's text fields are turned into Condition lists for
 * parts A to E and part 2, parsed dates and integer answers, and most missing coded answers get
 * -1. The computed underlying cause, errors, warnings and report are copied first, and their
 * titles are looked up last, once those codes are in place. A second set of Auto lists is then
 * built from the processed codes and match levels, with parenthesised text removed from the part 2
 * values.
 */
#pragma warning disable CS8629

using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

using DorisRuleEngine.DeathCertificate.Standard;
using DorisLocalDb;

using static DorisRuleEngine.Utils.Utils;
using DorisConfig;

using System.Text.Json;
using OCT;

using Microsoft.JSInterop;

namespace DorisDesktop.Components
{
    public partial class DeathCertificateComponent : ComponentBase
    {
        /// <summary>
        /// Record shown by the component, supplied by the parent; each time it is set, all derived
        /// properties below are refilled from it.
        /// </summary>
        [Parameter]
        public DeathCertificateEntity TheDeathCertificateEntity { get; set; }

        /// <summary>
        /// Supplied by the dependency injection container, not by the parent component.
        /// </summary>
        [Inject]
        public IDorisConfig TheDorisConfig { get; set; }

        [Inject]
        public DbDeathCertificateProvider DbDCProvider { get; set; }

        /// <summary>
        /// Public field, not a property, so it can be toggled directly while work runs; it feeds
        /// IsSaveOrProcessingDisabled.
        /// </summary>
        public bool IsProcessing = false;
        /// <summary>
        /// True when either IsSaveDisabled or IsProcessing is true, so one flag can disable the
        /// save and processing controls in both situations.
        /// </summary>
        public bool IsSaveOrProcessingDisabled
        {
            get
            {
                return IsSaveDisabled || IsProcessing;
            }
        }

        public bool ShowSavedLabel { get; set; } = false;


        /// <summary>
        /// Copied from the record by UpdateComputed; UpdateUCTitle turns a non-empty value into the
        /// UnderlyingCause title.
        /// </summary>
        public string? UnderlyingCauseOfDeathComputed { get; set; }
        /// <summary>
        /// Cluster form of the computed underlying cause; a non-empty value is turned into the
        /// UnderlyingCauseComplete title.
        /// </summary>
        public string? ClusterUnderlyingCauseOfDeathComputed { get; set; }

        public string? Errors { get; set; }
        public string? Warnings { get; set; }
        public string? Report { get; set; }

        /// <summary>
        /// Sex parsed by AdministrativeData.ParseSex, with -1 when parsing yields null, so it is
        /// never null after parameters are set.
        /// </summary>
        public int? sexValue { get; set; }
        public DateTime? DateBirth { get; set; }
        public DateTime? DateDeath { get; set; }

        public int? EstimatedAgeValue { get; set; }
        public string? EstimatedAgeType { get; set; }

        public bool IsDateBirthDeathSet { get; set; } = false;
        public bool isEstimatedAgeSet { get; set; } = false;

        /// <summary>
        /// Set to DateTime.Now on every parameter set.
        /// </summary>
        public DateTime? Today { get; set; }

        public int? MannerOfDeath { get; set; }
        public DateTime? MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; }

        public string? MannerOfDeathDescriptionExternalCause { get; set; }
        public int? MannerOfDeathPlaceOfOccuranceExternalCause { get; set; }

        public int? SurgeryWasPerformed { get; set; }
        public DateTime? SurgeryDate { get; set; }
        public string? SurgeryReason { get; set; }

        public int? AutopsyWasRequested { get; set; }
        public int? AutopsyFindings { get; set; }

        public int? FetalOrInfantDeathMultiplePregnancy { get; set; }
        public int? FetalOrInfantDeathStillborn { get; set; }
        public int? FetalOrInfantDeathDeathWithin24h { get; set; }
        public int? FetalOrInfantDeathBirthWeight { get; set; }
        public int? FetalOrInfantDeathPregnancyWeeks { get; set; }
        public int? FetalOrInfantDeathAgeMother { get; set; }
        public string? FetalOrInfantDeathPerinatalDescription { get; set; }

        public int? MaternalDeathWasPregnant { get; set; }
        public int? MaternalDeathTimeFromPregnancy { get; set; }
        public int? MaternalDeathPregnancyContribute{ get; set; }

        /// <summary>
        /// Conditions entered for each line of the certificate, built from the record's own codes,
        /// URIs, titles and intervals.
        /// </summary>
        private List<Condition>? ConditionsA;
        private List<Condition>? ConditionsB;
        private List<Condition>? ConditionsC;
        private List<Condition>? ConditionsD;
        private List<Condition>? ConditionsE;
        private List<Condition>? ConditionsP2;

        /// <summary>
        /// Conditions built from the record's processed codes and match levels, with no titles.
        /// </summary>
        private List<Condition>? ConditionsAutoA;
        private List<Condition>? ConditionsAutoB;
        private List<Condition>? ConditionsAutoC;
        private List<Condition>? ConditionsAutoD;
        private List<Condition>? ConditionsAutoE;
        private List<Condition>? ConditionsAutoP2;

        #region Update fields from database

        public bool Changed { get; private set; }


        /// <summary>
        /// The overload fills the entered fields first; SetPreprocessed then fills the Auto lists
        /// from the same record.
        /// </summary>
        protected override void OnParametersSet()
        {
            OnParametersSet(TheDeathCertificateEntity);
            SetPreprocessed(TheDeathCertificateEntity);
        }


        /// <summary>
        /// Builds each Auto list from a processed code, its URI and its match level; the title
        /// argument is null, so no titles are carried.
        /// </summary>
        private void SetPreprocessed(DeathCertificateFlat dcf)
        {
            ConditionsAutoA = GetConditions(dcf.ProcessedCauseOfDeathCodeA, dcf.ProcessedCauseOfDeathURIA, null, dcf.ProcessedCauseOfDeathMatchLevelA);
            ConditionsAutoB = GetConditions(dcf.ProcessedCauseOfDeathCodeB, dcf.ProcessedCauseOfDeathURIB, null, dcf.ProcessedCauseOfDeathMatchLevelB);
            ConditionsAutoC = GetConditions(dcf.ProcessedCauseOfDeathCodeC, dcf.ProcessedCauseOfDeathURIC, null, dcf.ProcessedCauseOfDeathMatchLevelC);
            ConditionsAutoD = GetConditions(dcf.ProcessedCauseOfDeathCodeD, dcf.ProcessedCauseOfDeathURID, null, dcf.ProcessedCauseOfDeathMatchLevelD);
            ConditionsAutoE = GetConditions(dcf.ProcessedCauseOfDeathCodeE, dcf.ProcessedCauseOfDeathURIE, null, dcf.ProcessedCauseOfDeathMatchLevelE);

            // Matches a parenthesised run of text with no closing bracket inside, so each "(...)"
            // group is removed from the part 2 code and URI before parsing; for example "X (y) Z"
            // becomes "X  Z".
            string pattern = @"\([^)]*\)";

            // A null part 2 code or URI is passed on as null rather than being run through
            // Regex.Replace.
            ConditionsAutoP2 = GetConditions(
                dcf.ProcessedCauseOfDeathCodePart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathCodePart2, pattern, "") : null,
                dcf.ProcessedCauseOfDeathURIPart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathURIPart2, pattern, "") : null,
                null, dcf.ProcessedCauseOfDeathMatchLevelPart2);
        }

        /// <summary>
        /// A null record leaves the computed values unchanged; otherwise all five are overwritten,
        /// including with null.
        /// </summary>
        private void UpdateComputed(DeathCertificateFlat dcf)
        {
            if (dcf == null)
            {
                return;
            }

            this.UnderlyingCauseOfDeathComputed = dcf.UnderlyingCauseOfDeathComputed;
            this.ClusterUnderlyingCauseOfDeathComputed = dcf.ClusterUnderlyingCauseOfDeathComputed;

            this.Errors = dcf.Errors;
            this.Warnings = dcf.Warnings;
            this.Report = dcf.Report;
        }

        /// <summary>
        /// A title is looked up only for a non-empty code, so when the code is null or empty the
        /// earlier title stays as it was.
        /// </summary>
        private void UpdateUCTitle()
        {
            if (!string.IsNullOrEmpty(UnderlyingCauseOfDeathComputed))
            {
                UnderlyingCause = GetTitle(this.UnderlyingCauseOfDeathComputed);
            }

            if (!string.IsNullOrEmpty(ClusterUnderlyingCauseOfDeathComputed))
            {
                UnderlyingCauseComplete = GetTitle(this.ClusterUnderlyingCauseOfDeathComputed);
            }
        }

        /// <summary>
        /// Private overload that fills the component's fields from the record; it returns early on
        /// null and leaves every field as it was.
        /// </summary>
        private void OnParametersSet(DeathCertificateFlat? dcf)
        {
            if (dcf == null)
            {
                return;
            }

            // Runs before the lists are built so that the computed codes are already in place when
            // UpdateUCTitle runs at the end.
            UpdateComputed(dcf);

            // The processed title string is used only when it is exactly as long as the code
            // string; for example a 3-character code and a 5-character title give null, and the
            // conditions are built without those titles. The fourth argument here is the interval,
            // where SetPreprocessed passes a match level.
            ConditionsA = GetConditions(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.CauseOfDeathCodeA!=null && dcf.ProcessedCauseOfDeathEntityTitleA != null && dcf.CauseOfDeathCodeA.Length == dcf.ProcessedCauseOfDeathEntityTitleA.Length ? dcf.ProcessedCauseOfDeathEntityTitleA : null, dcf.IntervalA);
            // Each list is passed through UpdateTitle right after it is built.
            ConditionsA = UpdateTitle(ConditionsA);

            ConditionsB = GetConditions(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.CauseOfDeathCodeB != null && dcf.ProcessedCauseOfDeathEntityTitleB != null && dcf.CauseOfDeathCodeB.Length == dcf.ProcessedCauseOfDeathEntityTitleB.Length ? dcf.ProcessedCauseOfDeathEntityTitleB : null, dcf.IntervalB);
            ConditionsB = UpdateTitle(ConditionsB);
            
            ConditionsC = GetConditions(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.CauseOfDeathCodeC != null && dcf.ProcessedCauseOfDeathEntityTitleC != null &&  dcf.CauseOfDeathCodeC.Length == dcf.ProcessedCauseOfDeathEntityTitleC.Length ? dcf.ProcessedCauseOfDeathEntityTitleC : null, dcf.IntervalC);
            ConditionsC = UpdateTitle(ConditionsC);

            ConditionsD = GetConditions(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.CauseOfDeathCodeD != null && dcf.ProcessedCauseOfDeathEntityTitleD != null && dcf.CauseOfDeathCodeD.Length == dcf.ProcessedCauseOfDeathEntityTitleD.Length ? dcf.ProcessedCauseOfDeathEntityTitleD : null, dcf.IntervalD);
            ConditionsD = UpdateTitle(ConditionsD);

            ConditionsE = GetConditions(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.CauseOfDeathCodeE != null && dcf.ProcessedCauseOfDeathEntityTitleE != null && dcf.CauseOfDeathCodeE.Length == dcf.ProcessedCauseOfDeathEntityTitleE.Length ? dcf.ProcessedCauseOfDeathEntityTitleE : null, dcf.IntervalE);         
            ConditionsE = UpdateTitle(ConditionsE);

            // Part 2 goes through GetConditionsP2, which takes no interval, unlike parts A to E.
            ConditionsP2 = GetConditionsP2(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2, dcf.CauseOfDeathCodePart2!=null  && dcf.ProcessedCauseOfDeathEntityTitlePart2 != null && dcf.CauseOfDeathCodePart2.Length == dcf.ProcessedCauseOfDeathEntityTitlePart2.Length ? dcf.ProcessedCauseOfDeathEntityTitlePart2 : null);
            ConditionsP2 = UpdateTitle(ConditionsP2);

            this.Today = DateTime.Now;
            sexValue = AdministrativeData.ParseSex(dcf.Sex);
            if(sexValue == null)
            {
                sexValue = -1;
            }

            // EstimatedAge holds one string that is split into a numeric value and a unit type;
            // null or empty leaves both properties as they were.
            if (dcf.EstimatedAge != null && dcf.EstimatedAge != "")
            {
                this.EstimatedAgeValue = Utils.DurationFromStandardGetValue(dcf.EstimatedAge);
                this.EstimatedAgeType = Utils.DurationFromStandardGetType(dcf.EstimatedAge);
            }

            // DateTime.Parse throws on text it cannot read and depends on the current culture;
            // null or empty input leaves the earlier value in place.
            if (dcf.DateBirth != null && dcf.DateBirth != "")
            {
                this.DateBirth = DateTime.Parse(dcf.DateBirth);
            }

            if (dcf.DateDeath != null && dcf.DateDeath != "")
            {
                this.DateDeath = DateTime.Parse(dcf.DateDeath);
            }


            // Coded answers are parsed with ParseInt; when the result is null, the field is set to
            // -1 below so it is never left null.
            if(dcf.MannerOfDeath != null && dcf.MannerOfDeath != "")
            {
                this.MannerOfDeath = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MannerOfDeath);

            }

            // This also applies when the text was null or empty, so a record with no manner of
            // death gives -1.
            if (this.MannerOfDeath == null)
            {
                this.MannerOfDeath = -1;
            }


            if (dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != null && dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != "")
            {
                this.MannerOfDeathDateOfExternalCauseOrPoisoning = DateTime.Parse(dcf.MannerOfDeathDateOfExternalCauseOrPoisoning);
            }

            // Free-text fields are copied as they are, null included, unlike the parsed fields,
            // which only change when the source is non-empty.
            this.MannerOfDeathDescriptionExternalCause = dcf.MannerOfDeathDescriptionExternalCause;


            if (dcf.MannerOfDeathPlaceOfOccuranceExternalCause != null && dcf.MannerOfDeathPlaceOfOccuranceExternalCause != "")
            {
                this.MannerOfDeathPlaceOfOccuranceExternalCause = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MannerOfDeathPlaceOfOccuranceExternalCause);
            }

            if (this.MannerOfDeathPlaceOfOccuranceExternalCause == null)
            {
                this.MannerOfDeathPlaceOfOccuranceExternalCause = -1;
            }

            if (dcf.SurgeryWasPerformed != null && dcf.SurgeryWasPerformed != "")
            {
                this.SurgeryWasPerformed = DorisRuleEngine.Utils.Utils.ParseInt(dcf.SurgeryWasPerformed);
            }

            if (this.SurgeryWasPerformed == null)
            {
                this.SurgeryWasPerformed = -1;
            }

            if (dcf.SurgeryDate != null && dcf.SurgeryDate != "")
            {
                this.SurgeryDate = DateTime.Parse(dcf.SurgeryDate);
            }

            this.SurgeryReason = dcf.SurgeryReason;

            if (dcf.AutopsyWasRequested != null && dcf.AutopsyWasRequested != "")
            {
                this.AutopsyWasRequested = DorisRuleEngine.Utils.Utils.ParseInt(dcf.AutopsyWasRequested);
            }

            if (this.AutopsyWasRequested == null)
            {
                this.AutopsyWasRequested = -1;
            }

            if (dcf.AutopsyFindings != null && dcf.AutopsyFindings != "")
            {
                this.AutopsyFindings = DorisRuleEngine.Utils.Utils.ParseInt(dcf.AutopsyFindings);
            }

            if (this.AutopsyFindings == null)
            {
                this.AutopsyFindings = -1;
            }

            if (dcf.FetalOrInfantDeathMultiplePregnancy != null && dcf.FetalOrInfantDeathMultiplePregnancy != "")
            {
                this.FetalOrInfantDeathMultiplePregnancy = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathMultiplePregnancy);
            }

            if (this.FetalOrInfantDeathMultiplePregnancy == null)
            {
                this.FetalOrInfantDeathMultiplePregnancy = -1;
            }

            if (dcf.FetalOrInfantDeathStillborn != null && dcf.FetalOrInfantDeathStillborn != "")
            {
                this.FetalOrInfantDeathStillborn = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathStillborn);
            }

            if (this.FetalOrInfantDeathStillborn == null)
            {
                this.FetalOrInfantDeathStillborn = -1;
            }

            // Unlike the neighbouring fetal fields, this answer, the birth weight, the pregnancy
            // weeks and the mother's age get no -1 default and can stay null.
            if (dcf.FetalOrInfantDeathDeathWithin24h != null && dcf.FetalOrInfantDeathDeathWithin24h != "")
            {
                this.FetalOrInfantDeathDeathWithin24h = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathDeathWithin24h);
            }

            if (dcf.FetalOrInfantDeathBirthWeight != null && dcf.FetalOrInfantDeathBirthWeight != "")
            {
                this.FetalOrInfantDeathBirthWeight = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathBirthWeight);
            }

            if (dcf.FetalOrInfantDeathPregnancyWeeks != null && dcf.FetalOrInfantDeathPregnancyWeeks != "")
            {
                this.FetalOrInfantDeathPregnancyWeeks = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathPregnancyWeeks);
            }

            if (dcf.FetalOrInfantDeathAgeMother != null && dcf.FetalOrInfantDeathAgeMother != "")
            {
                this.FetalOrInfantDeathAgeMother = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathAgeMother);
            }



            this.FetalOrInfantDeathPerinatalDescription = dcf.FetalOrInfantDeathPerinatalDescription;


            if (dcf.MaternalDeathWasPregnant != null && dcf.MaternalDeathWasPregnant != "")
            {
                this.MaternalDeathWasPregnant = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathWasPregnant);
            }            

            if (this.MaternalDeathWasPregnant == null)
            {
                this.MaternalDeathWasPregnant = -1;
            }

            if (dcf.MaternalDeathTimeFromPregnancy != null && dcf.MaternalDeathTimeFromPregnancy != "")
            {
                this.MaternalDeathTimeFromPregnancy = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathTimeFromPregnancy);
            }

            if (this.MaternalDeathTimeFromPregnancy == null)
            {
                this.MaternalDeathTimeFromPregnancy = -1;
            }

            if (dcf.MaternalDeathPregnancyContribute != null && dcf.MaternalDeathPregnancyContribute != "")
            {
                this.MaternalDeathPregnancyContribute = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathPregnancyContribute);
            }

            if (this.MaternalDeathPregnancyContribute == null)
            {
                this.MaternalDeathPregnancyContribute = -1;
            }

            // Runs last, because it reads the computed codes that UpdateComputed copied at the
            // start.
            UpdateUCTitle();
        }
        #endregion

    }
}
