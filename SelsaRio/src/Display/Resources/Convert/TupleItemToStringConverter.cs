/*
 * A one-way WPF converter that shows the first string of a (string, string) tuple, such as the
 * frequency from a refresh-rate pair.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace SelsaRio.Display.Resources.Convert
{
    class TupleItemToStringConverter : IValueConverter
    {
        /// <summary>
        /// A null value casts to a null tuple and returns null. A value of any other type throws
        /// InvalidCastException, which is logged and also results in null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var tuple = (System.Tuple<string, string>)value;

                if (tuple != null)
                {
                    return tuple.Item1;
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Always returns null, so the converter only works toward the view.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
