/*
 * The installer's main window state, shared as one instance; its UIManager carries the requests
 * that end the application.
 */
using System;

namespace Installer.Core.ViewModels
{
    public class MainWindowViewModel
    {
        public static MainWindowViewModel Instance { get; } = new MainWindowViewModel();

        public UIManager UIManager { get; } = new UIManager();
    }

    public class UIManager
    {
        public event Action AppShutdownRequested;

        public void RequestAppShutdown()
        {
            AppShutdownRequested?.Invoke();
        }
    }
}
