using System.Windows;
using System.Windows.Controls;

namespace Jaltelio.DST.Presentation.TemplateSelectors
{
    /// <summary>
    /// Provides a default mechanism for selecting the data template for an item in the current window or application; template fallback included.
    /// </summary>
    public class FallbackTemplateSelector : DefaultTemplateSelector
    {
        /// <summary>
        /// Gets or sets the fallback template.
        /// </summary>
        public DataTemplate FallbackTemplate { get; set; }

        /// <summary>
        /// When overridden in a derived class, returns a DataTemplate based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a DataTemplate or null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The base selection runs first, so FallbackTemplate is used only when it returns
            // null, never in place of a template it found.
            var template = base.SelectTemplate(item, container);
            // If FallbackTemplate is unset too, null is still returned.
            if (template == null)
                template = FallbackTemplate;
            return template;
        }
    }
}
