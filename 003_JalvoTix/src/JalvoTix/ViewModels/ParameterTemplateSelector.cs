/*
 * Picks the WPF data template for a parameter row. Any parameter with non-null LookupValues gets
 * the lookup template; otherwise the choice follows TypeId. Objects that are not parameters, and
 * types with no matching case, fall back to the base selector.
 */
namespace JalvoTix.ViewModels
{
    using System.Windows;
    using System.Windows.Controls;
    using Models;

    internal class ParameterTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LookupParameterDataTemplate { get; set; }

        public DataTemplate BooleanParameterDataTemplate { get; set; }

        public DataTemplate IntParameterDataTemplate { get; set; }

        public DataTemplate DoubleParameterDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is NORRIRAParameter parameter))
            {
                return base.SelectTemplate(item, container);
            }

            // Checked before the type switch, so a Bool, Double or Integer parameter that has
            // lookup values is still shown with the lookup template.
            if (parameter.LookupValues != null)
            {
                return this.LookupParameterDataTemplate;
            }

            return parameter.TypeId switch
            {
                NORRIRAParameter.NORRIRAParameterType.Bool => this.BooleanParameterDataTemplate,
                NORRIRAParameter.NORRIRAParameterType.Double => this.DoubleParameterDataTemplate,
                NORRIRAParameter.NORRIRAParameterType.Integer => this.IntParameterDataTemplate,
                _ => base.SelectTemplate(item, container),
            };
        }
    }
}
