namespace Obrinex.AnalysisModule.Remoting
{
    /// <summary>
    /// Connection to one analysis server as its events report it: the connection state, how far
    /// loading the model data has come, and the model class loaded last.
    /// </summary>
    public abstract class ModuleConnector
    {
        public RemoteState State { get; set; } = new RemoteState();

        /// <summary>
        /// 0..1.
        /// </summary>
        public double LoadingProgressFraction { get; set; }

        public AnalysisModelClass CurrentModelClass { get; set; }
    }

    /// <summary>
    /// Connector to the ident module; its model classes are IdentModelClass.
    /// </summary>
    public class IdentModuleConnector : ModuleConnector
    {
    }

    /// <summary>
    /// Connector to the quantifier module; its model classes are QuantifierModelClass.
    /// </summary>
    public class QuantifierModuleConnector : ModuleConnector
    {
    }
}
