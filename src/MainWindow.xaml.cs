/*
 * Window code-behind whose constructor only builds the layout declared in its XAML.
 */
using System.Windows;

namespace JaldaRo
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
