/*
 * Code-behind for a window that the user moves by dragging it with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF
{
    /// <summary>
    /// Interaction logic for ReviewWindow.xaml
    /// </summary>
    public partial class ReviewWindow : Window, ICloseable
    {
        public ReviewWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The check is needed because DragMove throws if the left button is not pressed.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
