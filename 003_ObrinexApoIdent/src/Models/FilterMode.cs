namespace Obrinex.ApoIdent.Models
{
    /// <summary>
    /// Values of <see cref="ReportInfoFilter.FilterMode"/>: the search panel of the archive whose
    /// fields filter the reports.
    /// </summary>
    public static class FilterMode
    {
        /// <summary>One term for substance name, Latin name, test id or CAS number.</summary>
        public const int Text = 0;

        /// <summary>Expiry date within a period.</summary>
        public const int Expire = 1;

        /// <summary>Every field of the advanced search.</summary>
        public const int Advanced = 2;
    }
}
