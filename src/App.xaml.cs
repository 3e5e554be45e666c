using System;
using System.Windows;
using JaldaRo.Views;
using JaldaRo.Helpers;

namespace JaldaRo
{
    public partial class App : Application
    {
        /// <summary>
        /// Startup runs licence, trial, database and backup steps in order and only then shows the
        /// login window, so any failed gate calls Shutdown before a window exists.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Errors on the UI thread are shown and marked handled, so the app keeps running
            // instead of closing.
            DispatcherUnhandledException += (s, ex) =>
            {
                MessageBox.Show("An unexpected error occurred:\n\n" + ex.Exception.Message
                                + "\n\nPlease contact support if this continues.",
                                "TS POS — Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ex.Handled = true;
            };
            // This handler cannot keep the process alive; it only tells the user before the app
            // closes.
            AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            {
                MessageBox.Show("A fatal error occurred:\n\n" + (ex.ExceptionObject as Exception)?.Message
                                + "\n\nThe application will close.",
                                "TS POS — Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
            };

            var (licensed, expiry, cache) = await Services.LicenseService.CheckOnStartupAsync();

            // The trial is checked only when there is no valid licence, and it is keyed to this
            // device's id.
            if (!licensed)
            {
                // Check trial first
                var (inTrial, daysLeft, trialMsg) = Services.TrialService.CheckTrial(Services.LicenseService.GetDeviceId());

                if (inTrial)
                {
                    // Trial still active — show warning and open app
                    MessageBox.Show(
                        "TS POS — Free Trial\n\n" + trialMsg +
                        "\n\nPurchase a license before your trial ends to keep using the software.",
                        "TS POS — Trial Mode",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    // Fall through to open the app
                }
                else
                {
                    // Trial expired or not found — hard lock
                    MessageBox.Show(
                        trialMsg + "\n\nContact Developer on WhatsApp for Full Access.",
                        "TS POS — License Required",
                        MessageBoxButton.OK, MessageBoxImage.Warning);

                    // In trial mode this dialog is skipped; when the trial has ended, startup
                    // continues only if activation succeeds in the dialog.
                    // The dialog is the only window, so closing it would end the app before the
                    // login window opens; startup decides that here instead.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    var licWin = new LicenseWindow();
                    licWin.ShowDialog();
                    ShutdownMode = ShutdownMode.OnLastWindowClose;
                    if (!licWin.Activated) { Shutdown(); return; }
                }
            }

            // Ensure DB exists
            try { DatabaseHelper.EnsureDatabase(); }
            catch (Exception dbEx)
            {
                MessageBox.Show("Could not connect to SQL Server.\n\n" + dbEx.Message +
                    "\n\nMake sure SQL Server Express is installed and running.",
                    "TS POS — Database Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(); return;
            }
            // Tables are created only after EnsureDatabase succeeds, because they need the
            // database to exist.
            try { JaldaRo.Helpers.DatabaseSetup.EnsureTables(); }
            catch (Exception sqlEx) { System.Windows.MessageBox.Show("DB Setup Error:\n" + sqlEx.Message, "Startup Error"); Shutdown(); return; }
            // The backup runs after table setup because it reads the backup path from the Settings
            // table.
            TryAutoBackup();

            // The login window is set as MainWindow so the app has a main window once startup
            // completes.
            Dispatcher.Invoke(() =>
            {
                var login = new LoginWindow();
                MainWindow = login;
                login.Show();
                login.Activate();
                login.Focus();
            });
        }

        // Silently back up the database once per 24 hours
        private static void TryAutoBackup()
        {
            try
            {
                var path = JaldaRo.Helpers.DatabaseHelper
                    .ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingKey='BackupPath'")
                    ?.ToString();

                // When no backup path is set, auto backup is turned off.
                if (string.IsNullOrWhiteSpace(path)) return;

                var last = JaldaRo.Helpers.DatabaseHelper.GetLastBackupTime(path);
                // No earlier backup means one is made now; e.g. a backup 23.5 hours old is not yet
                // due.
                bool needed = last == null || (DateTime.Now - last.Value).TotalHours >= 24;

                if (needed)
                    JaldaRo.Helpers.DatabaseHelper.BackupDatabase(path);
            }
            catch { /* Never let a backup failure block app startup */ }
        }
    }
}
