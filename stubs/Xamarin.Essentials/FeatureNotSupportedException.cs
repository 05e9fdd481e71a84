// Stands in for Xamarin.Essentials.FeatureNotSupportedException of the Xamarin.Essentials library:
// what a feature the device lacks throws. The app catches it; nothing here throws it.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
