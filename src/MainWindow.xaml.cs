/*
 * Hosts the setup wizard: the window binds to one InstallerViewModel, hands each Next click to its
 * MoveNext and closes on Cancel.
 */
using System.Windows;
using BrandedSetup.ViewModels;

namespace BrandedSetup
{
    public partial class MainWindow : Window
    {
        private readonly InstallerViewModel viewModel = new InstallerViewModel();

        public MainWindow()
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model.
            DataContext = viewModel;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.MoveNext();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
