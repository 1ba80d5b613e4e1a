namespace Obrinex.AnalysisModule.Authentication
{
    /// <summary>
    /// Where a model class comes from: the factory database, the user's database, added for the
    /// session only, or the server's list of substances that cannot be measured.
    /// </summary>
    public enum AccessDatabaseType
    {
        FactoryDatabase,
        UserDatabase,
        TemporaryAdded,
        NotMeasurableModelServer
    }
}
