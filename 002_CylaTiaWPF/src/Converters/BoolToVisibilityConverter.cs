/*
 * Converts a bool to a Visibility when the binding target is Visibility. True shows the element,
 * while false hides it using the Visibility passed as the converter parameter, or Collapsed when
 * the parameter is not one. Converting back maps only Visible to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CylaTia.WPF.Converters
{
public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool && targetType == typeof(Visibility))
        {
            if ((bool)value == true)
            {
                return Visibility.Visible;
            }
            else
            {
                if(parameter is Visibility == true)
                {
                    return parameter;
                }
                return Visibility.Collapsed;
            }
        }
        // A null value is handled like false, with the same parameter rule.
        if(value is null == true)
        {
            if (parameter is Visibility == true)
            {
                return parameter;
            }
            return Visibility.Collapsed;
        }
        // Any other value shows the element, including a bool when the target type is not
        // Visibility.
        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility && targetType == typeof(bool))
        {
            if ((Visibility)value == Visibility.Visible)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        throw new ArgumentException("Invalid argument/return type. Expected argument: Visibility and return type: bool");
    }
}
}
