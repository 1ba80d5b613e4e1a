namespace Obrinex.AnalysisModule.Authentication
{
    /// <summary>
    /// Where a model class comes from and which analysis it serves.
    /// </summary>
    public class AccessDatabaseInfo
    {
        public AccessDatabaseType DatabaseType { get; set; }

        public AnalysisType AnyalysisType { get; set; }
    }
}
