/*
 * Opens a URI in a browser. When the URI's scheme has a key under HKEY_CLASSES_ROOT, the URI is
 * handed to the shell through Process.Start; otherwise the Internet Explorer executable is started
 * with the URI as its argument. Launch returns whether a process was started and logs the reason
 * when it was not.
 */
using Installer.Core.Helpers.Log;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.ComponentModel;

namespace Installer.Core.Helpers
{
    public class BrowserLauncher
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();
        public bool Launch(string uri)
        {
            bool hasUriScheme = false;
            string uriScheme = "";
            try
            {
                try
                {
                    // A malformed URI is caught below and leaves hasUriScheme false, so it still
                    // goes to the fallback browser. Example: "example", which has no scheme,
                    // throws UriFormatException and is then passed to iexplore.exe unchanged.
                    uriScheme = GetUriScheme(uri);
                    hasUriScheme = HasUriSchemeAssociation(uriScheme);
                }
                catch (UriFormatException uriFormatEx)
                {
                    _logger.Error(uriFormatEx, $"Error in Uri format {uri}");
                }

                if (hasUriScheme)
                {
                    Process.Start(uri);
                    return true;
                }
                else
                {
                    _logger.Error($"No Uri scheme association for {uriScheme}");
                    string iExplorerPath;
                    if (TryGetIExplorerPath(out iExplorerPath))
                    {
                        Process.Start(iExplorerPath, uri);
                        return true;
                    }
                    else
                    {
                        _logger.Error("IExplorer not found!");
                        return false;
                    }
                }
                
            }
            catch (Win32Exception exc)
            {
                string errorLine = "Unable lo launch URI: " + uri + Environment.NewLine;
                errorLine += "NativeErrorCode: " + exc.NativeErrorCode + Environment.NewLine;
                if (hasUriScheme)
                {
                    errorLine += "Scheme registry key exists";
                }
                else
                {
                    errorLine += "Scheme registry key DOESN't exist!";
                }
                _logger.Error(errorLine);
                return false;
            }
            
        }

        private static string GetUriScheme(string uri)
        {
            return new Uri(uri).Scheme;
        }
        
        private static bool HasUriSchemeAssociation(string uriScheme)
        {
            // An empty scheme counts as unassociated without touching the registry.
            if (string.IsNullOrEmpty(uriScheme))
            {
                return false;
            }

            // Only the existence of the key is checked, not what handler it names.
            using (RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(uriScheme))
            {
                return regKey != null;
            }
        }

        private static bool TryGetIExplorerPath(out string iexploreFilePath)
        {
            string iExplorerFileRelativePath = @"\Internet Explorer\iexplore.exe";
            string programFilesIExplorerPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + iExplorerFileRelativePath;
            string programFilesX86IExplorerPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + iExplorerFileRelativePath;
            // ProgramFiles is checked before ProgramFilesX86 and the first existing executable
            // wins; the out value is an empty string when neither exists.
            if (File.Exists(programFilesIExplorerPath))
            {
                iexploreFilePath = programFilesIExplorerPath;
                return true;
            }
            if (File.Exists(programFilesX86IExplorerPath))
            {
                iexploreFilePath = programFilesX86IExplorerPath;
                return true;
            }
            iexploreFilePath = String.Empty;
            return false;
        }
    }
}
