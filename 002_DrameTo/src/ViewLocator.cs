/*
 * Resolves a view for a view model by name. For any object whose type lies in DrameTo.ViewModels,
 * Build swaps the namespace and strips "ViewModel" to find a view type. It then creates that view
 * through its parameterless constructor, or shows a "Not Found" text block when no such type
 * exists.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using DrameTo.ViewModels;
using DrameTo.Views;

namespace DrameTo
{
    public class ViewLocator : IDataTemplate
    {

        public Control? Build(object? data)
        {
            if (data is null)
                return null;

            // Look in DrameTo.ViewModels
            var name = data.GetType().FullName!;
            // Maps DrameTo.ViewModels.FooViewModel to DrameTo.Views.Foo; every occurrence of
            // "ViewModel" in the full name is removed, not only the suffix.
            name = name.Replace(".ViewModels.", ".Views.");
            name = name.Replace("ViewModel", string.Empty);

            // For example, DrameTo.ViewModels.SettingsViewModel becomes DrameTo.Views.Settings.
            var type = Type.GetType(name) ?? typeof(ViewLocator).Assembly.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type)!;
            }

            return new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object? data)
        {
            var type = data?.GetType();
            return type?.Namespace != null && type.Namespace.StartsWith("DrameTo.ViewModels", StringComparison.Ordinal);
        }
    }
}
