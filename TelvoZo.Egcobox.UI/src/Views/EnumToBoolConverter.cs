namespace TelvoZo.Egcobox.UI.Views
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// True when the bound enum value has the name given as ConverterParameter; checking the item
    /// sets that value, unchecking leaves the value alone.
    /// </summary>
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
