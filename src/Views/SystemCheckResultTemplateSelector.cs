/*
 * Picks a data template for a system check status. Checking uses the loading template, while Ok,
 * Warning and Failed each use their own template.
 */
using EmbeddedUI.Services.SystemValidation;
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI.Views
{
    public class SystemCheckResultTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OkTemplate { get; set; }

        public DataTemplate WarningTemplate { get; set; }

        public DataTemplate ErrorTemplate { get; set; }

        public DataTemplate LoadingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is CheckResultStatus status)
            {
                switch (status)
                {
                    case CheckResultStatus.Checking:
                        return LoadingTemplate;

                    case CheckResultStatus.Ok:
                        return OkTemplate;

                    case CheckResultStatus.Warning:
                        return WarningTemplate;

                    case CheckResultStatus.Failed:
                        return ErrorTemplate;
                }
            }

            // Items that aren't a CheckResultStatus, and status values with no case above, also
            // get the loading template.
            return LoadingTemplate;
        }
    }
}
