/*
 * Markup extensions that build one-way bindings to the shared LocalizationResourceManager
 * instance. One binding reads a translated string by key and the other reads the flow direction.
 */
using Microsoft.Maui.Controls.Xaml;

namespace selvaRex.Mobile.Lib.Helpers
{
    /// <summary>
    /// ContentProperty lets XAML pass the key positionally, so the Name is set without writing
    /// Name=.
    /// </summary>
    [ContentProperty(nameof(Name))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Name { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Name}]",
                Source = LocalizationResourceManager.Instance,
            };
        }

        /// <summary>
        /// The non-generic interface member forwards to the typed ProvideValue, so both entry
        /// points return the same binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
    public class FlowDirectionExtension : IMarkupExtension<BindingBase>
    {
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = nameof(LocalizationResourceManager.Instance.FlowDirection),
                Source = LocalizationResourceManager.Instance,
            };
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
