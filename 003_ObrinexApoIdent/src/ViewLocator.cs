/*
 * Maps a view model to its view by reflection. The view model's full type name, with "ViewModel"
 * replaced by "View", is looked up in the same assembly, instantiated and given the view model as
 * DataContext. Match limits this template to DialogViewModel and ObservableValidator instances.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdent.ViewModels;
using System;

namespace Obrinex.ApoIdent
{
    public class ViewLocator : IDataTemplate
    {
        public Control? Build (object? data)
        {
            if (data is not object)
                return null;

            // Replace changes every occurrence, so "A.ViewModels.LoginViewModel" becomes
            // "A.Views.LoginView". If no type has that name, Build returns null.
            var viewName = data.GetType().FullName!.Replace ("ViewModel", "View");

            var viewAssembly = data.GetType().Assembly;

            Type? viewType = null;

            viewType = viewAssembly.GetType (viewName);

            if (viewType == null)
                return null;

            // The view type needs a public parameterless constructor, or CreateInstance throws.
            var control = (Control)Activator.CreateInstance (viewType)!;
            control!.DataContext = data;

            return control;
        }

        public bool Match (object? data)
        {
            return (data is DialogViewModel || data is ObservableValidator);
        }
    }
}
