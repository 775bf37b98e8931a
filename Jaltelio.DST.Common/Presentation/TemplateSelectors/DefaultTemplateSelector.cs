using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jaltelio.DST.Presentation.TemplateSelectors
{
    /// <summary>
    /// Provides a default mechanism for selecting the data template for an item in the current window or application.
    /// </summary>
    public class DefaultTemplateSelector : DataTemplateSelector
    {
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
            if (item == null)
                return null;
            return FindTemplateForType(item.GetType(), container);
        }

        /// <summary>
        /// Finds the template for the specified type.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <param name="container">Container.</param>
        /// <returns>Data template.</returns>
        private static DataTemplate FindTemplateForType(Type dataType, DependencyObject container)
        {
            // Only FrameworkElements carry Resources; other nodes are passed over, but their
            // parents are still searched.
            if (container is FrameworkElement frameworkElement)
            {
                var dataTemplate = FindTemplateForType(dataType, frameworkElement.Resources);
                if (dataTemplate != null)
                    return dataTemplate;
            }

            // Walks up the visual tree, so the nearest resources win over those of ancestors and
            // the application.
            var parent = VisualTreeHelper.GetParent(container);
            if (parent != null)
                return FindTemplateForType(dataType, parent);
        
            // Last resort once the visual tree has no more parents.
            return FindTemplateForType(dataType, System.Windows.Application.Current.Resources);
        }

        /// <summary>
        /// Finds the template for the specified type.
        /// </summary>
        /// <param name="dataType">Data type.</param>
        /// <param name="resources">Resources.</param>
        /// <returns>Data template.</returns>
        private static DataTemplate FindTemplateForType(Type dataType, ResourceDictionary resources)
        {
            // IsAssignableFrom also matches templates for base types and interfaces; the first
            // match in dictionary order wins, not the most derived one.
            var dataTemplate = resources.Cast<DictionaryEntry>()
                .Where(e => (e.Key is DataTemplateKey) && e.Value is DataTemplate)
                .Select(e => new { templateType = (Type)((DataTemplateKey)e.Key).DataType, template = (DataTemplate)e.Value })
                .Where(a => a.templateType.IsAssignableFrom(dataType))
                .Select(a => a.template)
                .FirstOrDefault();

            if (dataTemplate != null)
                return dataTemplate;
            // The dictionary's own entries come before merged dictionaries, which are searched in
            // list order and depth first.
            foreach (var mergedDictionary in resources.MergedDictionaries)
            {
                dataTemplate = FindTemplateForType(dataType, mergedDictionary);
                if (dataTemplate != null)
                    return dataTemplate;
            }

            return null;
        }
    }
}
