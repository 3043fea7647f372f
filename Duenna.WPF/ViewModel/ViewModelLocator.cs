/*
 * Exposes each view model as a property resolved through the common service locator on every read,
 * so its lifetime is whatever the container registration gives. Cleanup sends a CLEANUP
 * notification to registered listeners.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;

namespace Duenna.WPF.ViewModel
{

    public class ViewModelLocator
    {
        static ViewModelLocator()
        {

        }

        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

        public AboutViewModel About => ServiceLocator.Current.GetInstance<AboutViewModel>();

        public ReviewViewModel Review => ServiceLocator.Current.GetInstance<ReviewViewModel>();

        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();

        public static void Cleanup()
        {
            Messenger.Default.Send(new NotificationMessage("CLEANUP"));
        }
    }
}
