using System;
using System.Windows;
using System.Windows.Input;
using Duenna.WPF.Interfaces;
using Duenna.WPF.ViewModel;

namespace Duenna.WPF.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ICloseable
    {
        public MainWindow()
        {
            InitializeComponent();
            // Closing tells every view model to clean up, which stops the monitor.
            Closed += (sender, e) => ViewModelLocator.Cleanup();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
