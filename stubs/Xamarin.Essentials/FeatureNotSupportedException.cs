// Stand-in for Xamarin.Essentials' FeatureNotSupportedException: a device feature this phone lacks.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
