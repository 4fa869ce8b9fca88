using System;
using System.Diagnostics;

namespace MelvaDex.CommonCode.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Writes the exception to the debug output, prefixed with the caller's tag.
        /// </summary>
        public static void LogException(string tag, Exception ex)
        {
            Debug.WriteLine($"{tag}{ex?.GetType().Name}: {ex?.Message}");
        }
    }
}
