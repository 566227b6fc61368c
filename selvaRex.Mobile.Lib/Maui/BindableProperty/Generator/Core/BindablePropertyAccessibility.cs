/*
 * Access levels for generated bindable properties, numbered like Roslyn's Accessibility enum.
 */
namespace Maui.BindableProperty.Generator.Core;

public enum BindablePropertyAccessibility
{
    Undefined = 0,
    Private = 1,
    /// <summary>
    /// C#: private protected
    /// </summary>
    ProtectedAndInternal = 2,
    Protected = 3,
    Internal = 4,
    ProtectedOrInternal = 5, // C#:protected internal
    Public = 6
}
