/*
 * Code-behind for a user control that loads its markup and nests a value converter shifting a
 * bound number by the converter parameter; Convert adds it and ConvertBack subtracts it, so a
 * two-way binding returns the original number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for SensorModuleControl.xaml
    /// </summary>
    public partial class SensorModuleControl : UserControl
    {
        public SensorModuleControl()
        {
            InitializeComponent();
        }

        public class minValConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
            {
                // A null parameter or value becomes 0 and a non-numeric string throws; parameter 5
                // with value 10 yields 15.
                double p = System.Convert.ToDouble(parameter);
                double v = System.Convert.ToDouble(value);
                return p + v;                //Can't return Null - can return DependancyProperty.UnsetValue

            }

            public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
            {
                double p = System.Convert.ToDouble(parameter);
                double v = System.Convert.ToDouble(value);
                // Reverses Convert: value 15 with parameter 5 gives 10.
                return v - p;                //Can't return Null - can return DependancyProperty.UnsetValue
            }

        }

    }


}
