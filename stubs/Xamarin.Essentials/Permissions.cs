// Stand-in for Xamarin.Essentials' Permissions: a permission is Denied until requested, then the phone's user grants it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied = 1,
        Granted = 3
    }

    public static class Permissions
    {
        private static readonly HashSet<Type> m_granted = new HashSet<Type>();

        public abstract class BasePermission
        {
        }

        public class ContactsRead : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (m_granted)
            {
                return Task.FromResult(m_granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (m_granted)
            {
                m_granted.Add(typeof(TPermission));
            }

            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// False: the user has never refused on this phone.
        /// </summary>
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
        {
            return false;
        }
    }
}
