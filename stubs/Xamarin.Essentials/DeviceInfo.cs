// Stand-in for Xamarin.Essentials' DeviceInfo: this phone runs Android 11.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only Android and iOS exist here; Xamarin.Essentials also defines others, such as UWP, Tizen
    /// and Unknown.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string m_name;

        private DevicePlatform(string name)
        {
            this.m_name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => this.m_name == other.m_name;

        public override bool Equals(object obj) => obj is DevicePlatform other && this.Equals(other);

        public override int GetHashCode() => this.m_name?.GetHashCode() ?? 0;

        public override string ToString() => this.m_name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => "11";
    }
}
