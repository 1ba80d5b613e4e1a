/*
 * CasNumberField is an optional identifier input whose format depends on the active profile. When
 * the profile supports the USA report country, the entry must be a hyphenated CAS-style number.
 * Otherwise it must be a PZN-style string of one to eight digits. IsCas is re-evaluated on every
 * access, so the pattern, the error text and the length all follow the current profile.
 */
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;
using System.Text.RegularExpressions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class CasNumberField : InputField<string>
    {
        /// <summary>
        /// The profile is queried on every validation rather than once in the constructor.
        /// </summary>
        private readonly ProfileManager profile_manager;

        /// <summary>
        /// Anchored patterns: IsMatch succeeds only when the whole entry matches. "1234567-89-0" matches
        /// the CAS pattern, and one to eight digits match the PZN pattern.
        /// </summary>
        private readonly Regex pattern_cas_number = new Regex(@"^\d{2,7}-\d{2}-\d\z", RegexOptions.Compiled);
        /// <summary>
        /// Because of \z, no trailing newline is accepted. "123456789" has nine digits and fails.
        /// </summary>
        private readonly Regex pattern_pzn = new Regex(@"^\d{1,8}\z", RegexOptions.Compiled);

        public CasNumberField(ProfileManager profile_manager)
        {
            // The profile must be assigned before Init, in case Init reaches members that read
            // IsCas.
            this.profile_manager = profile_manager;
            Init();
        }

        private bool IsCas
        {
            get { return profile_manager.IsSupportedCountry(ReportCountryType.Usa); }
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // An empty or null entry is valid. Only non-empty text is matched against the pattern.
            if (!string.IsNullOrEmpty(entry))
            {
                return (IsCas ? pattern_cas_number : pattern_pzn).IsMatch(entry);
            }

            return true;
        }

        protected override bool Compare(string value1, string value2)
        {
            return value1 == value2;
        }

        public override string GetEntryValue()
        {
            return entry;
        }

        public override string ErrorMessage
        {
            get
            {
                if (IsCas)
                {
                    return Catalog.GetString("The field can be empty or contain digits optionally separated by hyphens.");
                }
                else
                {
                    return Catalog.GetString("The field can be empty or the value must be a number.");
                }
            }
        }

        public override int FieldLength
        {
            get
            {
                if (IsCas)
                {
                    // 12 is the longest CAS form the pattern allows: 7 digits + hyphen + 2 digits
                    // + hyphen + 1 digit.
                    return 12;
                }
                else
                {
                    // 8 equals the maximum digit count of the PZN pattern.
                    return 8;
                }
            }
        }
    }
}
