/*
 * Carries the chosen target folder and the desktop-shortcut choice; both are fixed at construction
 * because the setters are private.
 */
namespace Installer.Core.InstallerFlow
{
    public class InstallationParameters
    {
        public string TargetDirectory { get; private set; }

        public bool CreateDesktopShortcut { get; private set; }

        public InstallationParameters(string targetDirectory, bool createShortcut)
        {
            TargetDirectory = targetDirectory;
            CreateDesktopShortcut = createShortcut;
        }
    }
}
