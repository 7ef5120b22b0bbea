/*
 * Holds the save state, the message fields and the tables of codes and text keys for the death
 * certificate component. Each table pairs a stored code with a text key rather than with display
 * text. Death-certificate tables are keyed by number and the duration table by unit name. Every
 * table begins with an entry whose text is empty, keyed -1, or by the string "null" for durations.
 * Code 9 is shared by most tables as the unknown entry.
 */
using DorisLocalDb;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using Language = OCT.Base.Language;
using Radzen;

namespace DorisDesktop.Components
{
    public partial class DeathCertificateComponent : ComponentBase
    {
        /// <summary>
        /// Starts true, so saving is off until other component code sets this to false.
        /// </summary>
        public bool IsSaveDisabled = true;

        /// <summary>
        /// MessageSaved and MessageColor both start empty, so nothing shows and no colour applies
        /// until they are assigned.
        /// </summary>
        public string MessageSaved = "";
        public string MessageColor = "";

        public string UnderlyingCause { get; set; } = "";
        public string UnderlyingCauseComplete { get; set; } = "";

        #region DeathCertificateValues
        /// <summary>
        /// Only 1, 2 and 9 are real codes; -1 pairs with empty text as the blank choice.
        /// </summary>
        public System.Collections.Generic.Dictionary<int?, string> sexList = new()
        {
            {-1, ""},
            {1, "DORIS_DC_Sex_Male"},
            {2, "DORIS_DC_Sex_Female"},
            {9, "DORIS_DC_General_Unknown"}
        };
        /// <summary>
        /// No is 0 and Yes is 1, so the codes do not follow the listing order; 9 again means
        /// unknown.
        /// </summary>
        public System.Collections.Generic.Dictionary<int?, string> booleanList = new()
        {
            {-1, ""},
            {1, "DORIS_DC_General_Yes"},
            {0, "DORIS_DC_General_No"},
            {9, "DORIS_DC_General_Unknown"}
        };
        /// <summary>
        /// Codes run 0 to 7 and then jump to 9; there is no entry for 8, so indexing this
        /// dictionary with 8 throws KeyNotFoundException.
        /// </summary>
        public System.Collections.Generic.Dictionary<int?, string> mannerOfDeathList = new()
        {
            {-1, ""},
            {0, "DORIS_DC_MOD_Disease"},
	        {1,"DORIS_DC_MOD_Accident"},
	        {2,"DORIS_DC_MOD_IntentionalSelfHarm"},
	        {3, "DORIS_DC_MOD_Assault"},
	        {4, "DORIS_DC_MOD_LegalIntervention"},
	        {5,"DORIS_DC_MOD_War"},
	        {6,"DORIS_DC_MOD_CouldNotBeDetermined"},
	        {7,"DORIS_DC_MOD_PendingInvestigation"},
            {9,"DORIS_DC_General_Unknown"}
        };
        /// <summary>
        /// Codes 0 to 8 are places and 9 is unknown, so every code from 0 to 9 has a key here.
        /// </summary>
        public System.Collections.Generic.Dictionary<int?, string> externalOccurenceList = new()
        {
            {-1, ""},
            {0,"DORIS_DC_POEC_AtHome"},
            {1,"DORIS_DC_POEC_ResidentialInstitution"},
            {2,"DORIS_DC_POEC_School"},
            {3,"DORIS_DC_POEC_SportsAndAthleticsArea"},
            {4,"DORIS_DC_POEC_StreetAndHighway"},
            {5,"DORIS_DC_POEC_TradeAndServiceArea"},
            {6,"DORIS_DC_POEC_IndustrialAndConstructionArea"},
            {7,"DORIS_DC_POEC_Farm"},
            {8,"DORIS_DC_POEC_OtherPlace"},
            {9,"DORIS_DC_General_Unknown"}
        };
        /// <summary>
        /// Codes 0 to 3 run from pregnancy at death to a year or more before it, followed by 9 for
        /// unknown.
        /// </summary>
        public System.Collections.Generic.Dictionary<int?, string> timePregnancyList = new()
        {
            {-1, ""},
            { 0, "DORIS_DC_TFP_AtTimeOfDeath"},
	        { 1, "DORIS_DC_TFP_Within42DaysBeforeTheDeath"},
	        {2, "DORIS_DC_TFP_Between43DaysUpTo1YearBeforeDeath"},
	        {3, "DORIS_DC_TFP_OneYearOrMoreBeforeDeath"}, 
	        {9, "DORIS_DC_General_Unknown"}
        };

        /// <summary>
        /// Keyed by unit name; the blank entry uses the literal string "null", not a null key,
        /// which a Dictionary would reject.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> durationList = new()
        {
            {"null", ""},
            {"Years", "DORIS_DC_IntervalTypeYears"},
            {"Months", "DORIS_DC_IntervalTypeMonths"},
            {"Weeks", "DORIS_DC_IntervalTypeWeeks"},
            {"Days", "DORIS_DC_IntervalTypeDays"},
            {"Hours", "DORIS_DC_IntervalTypeHours"},
            {"Minutes", "DORIS_DC_IntervalTypeMinutes"},
            {"Seconds", "DORIS_DC_IntervalTypeSeconds"},
            {"Unknown", "DORIS_DC_General_Unknown"}
        };

        #endregion
    }
}
