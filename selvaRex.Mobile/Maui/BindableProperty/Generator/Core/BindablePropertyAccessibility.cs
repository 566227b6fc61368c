/*
 * Declares seven access levels valued 0 to 6, from Undefined through Public.
 */
namespace Maui.BindableProperty.Generator.Core;

public enum BindablePropertyAccessibility
{
    Undefined,
    Private,
    ProtectedAndInternal,
    Protected,
    Internal,
    ProtectedOrInternal,
    Public,
}
