/*
 * Lists which analysis modules are present: none, one, or both.
 */
namespace Obrinex.ApoIdentCore.Enums
{
    public enum ModuleAvailableState
    {
        None,
        OnlyIdentModule,
        OnlyQuantifierModule,
        BothModules
    }
}
