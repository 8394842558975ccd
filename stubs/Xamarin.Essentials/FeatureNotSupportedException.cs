// Stand-in for Xamarin.Essentials (not served here): the exception the app catches for a feature
// a device lacks. Nothing in this stand-in throws it.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
