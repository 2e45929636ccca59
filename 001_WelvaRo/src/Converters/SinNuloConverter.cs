using System.Globalization;
using System.Windows.Data;

namespace WelvaRo.Converters;

/// <summary>
/// For the selection of a list that is rebuilt (community, province, locality, zone): when the new
/// list lacks the selected item, the list shows no selection and sends null, which the view models'
/// setters cannot take. Null is not sent on; the user picks from the new list.
/// </summary>
public class SinNuloConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value ?? Binding.DoNothing;
}
