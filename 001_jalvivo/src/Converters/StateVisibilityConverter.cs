/*
 * Maps a bound value to a bool for visibility, with the converter parameter choosing the test. The
 * tests are zero checks, null checks, sign checks, decimal.MaxValue checks, bool matches,
 * login-status checks, or by default membership in a '|'-separated list. Any exception inside,
 * such as a null value, unparsable text or a wrong unboxing cast, gives false. ConvertBack returns
 * true only when the parameter is "false".
 */
using jalvivo.Constants;
using System;
using Xamarin.Forms;
using System.Globalization;

namespace jalvivo.Converters
{
    public class StateVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                // A null parameter becomes an empty string and falls through to the list test in
                // default.
                switch (parameter?.ToString() ?? "")
                {
                    case "NOTZERO":
                        {
                            // The test compares the text form, so int 0 counts as zero but a
                            // decimal 0.00 prints as "0.00" and counts as not zero.
                            if (value.ToString() == "0")
                                return false;
                            else
                                return true;
                        }
                    case "ZERO":
                        {
                            if (value.ToString() == "0")
                                return true;
                            else
                                return false;
                        }
                    case "NOTNULL":
                        {
                            if (value == null)
                                return false;
                            else
                                return true;
                        }
                    case "POSITIVE":
                        {
                            // Zero counts as positive, since only values below zero return false.
                            if (Decimal.Parse(value.ToString()) < 0)
                                return false;
                            else
                                return true;
                        }
                    case "NEGATIVE":
                        {
                            if (Decimal.Parse(value.ToString()) < 0)
                                return true;
                            else
                                return false;
                        }
                    case "NULL":
                        {
                            if (value == null)
                                return true;
                            else
                                return false;
                        }
                    case "LOGGEDIN":
                        {
                            // The bound value is ignored. The result depends only on the user's
                            // Status being exactly "ready".
                            if (App.User.Status == "ready")
                                return true;
                            else
                                return false;
                        }
                    case "NOTZEROAUTH":
                        {
                            // Needs both a non-zero value and the "ready" status. A null value
                            // throws and lands in the catch as false.
                            if (value.ToString() != "0" && App.User.Status == "ready")
                                return true;
                            else
                                return false;
                        }
                    case "NOTMAXDECIMAL":
                        {
                            // The unboxing cast needs a boxed decimal. An int or double throws and
                            // yields false through the catch, even for MAXDECIMAL.
                            if ((decimal)value == decimal.MaxValue)
                                return false;
                            else
                                return true;
                        }
                    case "MAXDECIMAL":
                        {
                            if ((decimal)value == decimal.MaxValue)
                                return true;
                            else
                                return false;
                        }
                    case "false":
                        {
                            // Inverts a bool binding, showing the view when the value is false.
                            if((bool)value == false)
                                return true;
                            else
                                return false;
                        }
                    case "true":
                        {
                            if ((bool)value == true)
                                return true;
                            else
                                return false;
                        }
                    default:
                        {
                            // Example: parameter "A|B" with value "B" gives true. IndexOf compares
                            // with Equals, so a string value matches by content, but a non-string
                            // such as int 1 never equals the string "1".
                            var bits = (parameter?.ToString() ?? "").Split('|');


                            if (Array.IndexOf<object>(bits, value) > -1)
                                return true;
                            else
                                return false;
                        }
                }

            }
            catch (Exception)
            {
                return false;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ignores the value and depends only on the parameter text.
            if (parameter.ToString() == "false")
                return true;
            else
                return false;
        }


    }
}
