/*
 * Supports a death certificate component by turning a code into a linearization URI without its
 * release id, refreshing condition titles from their codes, saving pending database changes with a
 * status message and colour, and checking whether any free-text cause of death is filled in.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using OCT.ICD11;
using OCT.PostCoordination;

namespace DorisDesktop.Components
{
    public partial class DeathCertificateComponent : ComponentBase
    {
        public string GetUri(string code)
        {
            // A null or empty code returns an empty string before any parsing is tried.
            if (String.IsNullOrEmpty(code)) return ("");

            try
            {
                PostcoordinationCodeSetResult cob = PostcoordinationCodeSet.CreateFromCode(TheDorisConfig.MMS, code, true);
                // An error flag and a thrown exception both yield an empty string, so callers get
                // "" for any code that cannot be parsed.
                if (cob.Error) return ("");
                else return (ICD11Helper.LinURIWithReleaseIdToLinURIWithoutReleaseId(cob.PCCS.GetTheURIString(true)));
            }
            catch (Exception ex)
            {
                return ("");
            }
        }

        public List<DorisRuleEngine.DeathCertificate.Standard.Condition> UpdateTitle(List<DorisRuleEngine.DeathCertificate.Standard.Condition> conditions)
        {
            // Each condition's Text is overwritten in place, and the same list is returned.
            foreach (DorisRuleEngine.DeathCertificate.Standard.Condition condition in conditions) condition.Text = this.GetTitle(condition.Code);
            return conditions;
        }

        public async Task SaveToDatabaseAsync()
        {
            try
            {
                await DbDCProvider.SaveChangesAsync();
                MessageSaved = L("Saved");
                MessageColor = "#4fc172";
                // Saved runs after the message and colour are set, in both branches.
                await Saved();
            }
            catch (Exception ex)
            {
                MessageSaved = L("DORIS_RE_E_ComputationalError"); //jika setelah klik save ada error maka tampilkan alert error berikut
                MessageColor = "#fdd";
                await Saved();
            }
        }

        public bool ShowTextualData()
        {
            // True when at least one of the six text fields, lines A to E or Part 2, is non-empty.
            return ((!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextA))||(!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextB)) || (!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextC)) || (!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextD)) || (!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextE)) || (!String.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextPart2)));
        }
    }
}
