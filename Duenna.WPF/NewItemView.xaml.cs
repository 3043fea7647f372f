using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF
{
    /// <summary>
    /// Interaction logic for NewItemView.xaml
    /// </summary>
    public partial class NewItemView : Window, ICloseableAndResult
    {
        public NewItemView()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // DataContext can still be null while the window is loading, and PasswordChanged may
            // fire before the view model is attached.
            if (DataContext != null)
            {
                //It's somewhat unfortunate. Since PasswordBox.Password - Attached DependencyProperty doesn't support two bindings, 
                //with references to both ViewModel and Model (for some unknown reason, even with `mode=twoWay`), 
                //called from ViewModel you cannot update password, and PasswordBox.Password appears to be write-only property.                                                
                //View --[Command]-> ViewModel --(updates)-> Model  <--(NOT updated)-- View
                //I think that passing unsecured password as [View -> ViewModel] is the thing you should worry about
                //rather than making ViewModel determine whether it's valid or not and tell the View how to represent it.
                ((dynamic)DataContext).Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
