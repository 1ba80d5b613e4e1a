/*
 * Empty base that gives view models ObservableObject's property change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obrinex.ApoIdent.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
    }
}
