/*
 * Code-behind for a borderless-style window that the user moves by pressing the left mouse button
 * on it, which starts DragMove.
 */
using System.Windows;
using System.Windows.Input;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window, ICloseable
    {
        public AboutView()
        {
            InitializeComponent();
        }

        private void AboutWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button triggers the move, because DragMove throws unless the left
            // button is down.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
