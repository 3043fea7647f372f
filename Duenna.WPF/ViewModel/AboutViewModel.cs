using System.Reflection;
using Duenna.WPF.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace Duenna.WPF.ViewModel
{
    /// <summary>
    /// The About window: the program's version and a command that closes it.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public string TextVersion { get; }
        public RelayCommand<ICloseable> CloseCommand { get; private set; }

        public AboutViewModel()
        {
            TextVersion = "FS Duenna Version " + Assembly.GetExecutingAssembly().GetName().Version;
            CloseCommand = new RelayCommand<ICloseable>(window => window.Close());
        }
    }
}
