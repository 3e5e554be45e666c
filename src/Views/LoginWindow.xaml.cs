/*
 * Takes a username and password, checks them through AuthService.Login, and on success opens the
 * main window and closes itself. Pressing Enter in the password box runs the same login path.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JaldaRo.Services;

namespace JaldaRo.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtUsername.Text) ||
                string.IsNullOrWhiteSpace(TxtPassword.Password))
            {
                MessageBox.Show("Please enter username and password.", "TS POS");
                return;
            }

            if (AuthService.Login(TxtUsername.Text.Trim(), TxtPassword.Password))
            {
                var main = new MainWindow();
                main.Show();
                // The main window is shown before this one closes, so an app that exits when its
                // last window closes keeps running.
                Close();
            }
            else
            {
                MessageBox.Show("Invalid username or password.", "TS POS", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Only the password is cleared; the username stays for another attempt.
                TxtPassword.Clear();
            }
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // The handler ignores its arguments, so null sender and args are passed.
            if (e.Key == Key.Enter) BtnLogin_Click(null!, null!);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button pressed, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
