/*
 * Lets a XAML binding show a translation key as its text through the shared TranslationManager;
 * conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TranslationByMarkupExtension;

namespace BrandedSetup
{
    /// <summary>
    /// Shows a translation key, such as InstallerViewModel.NextButtonText, as its text.
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a string key; a key without a text comes back unchanged.
            return TranslationManager.Instance.Translate((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
