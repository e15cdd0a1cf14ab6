/*
 * Opens a URL or path with its default handler through the shell.
 */
using System.Diagnostics;

namespace RalveNia.Helpers
{
    public static class UrlHelper
    {
        public static void OpenAsUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
