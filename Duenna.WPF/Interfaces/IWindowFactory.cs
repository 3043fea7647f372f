/*
 * Builds a WPF Window from a view name string.
 */
using System.Windows;

namespace Duenna.WPF.Interfaces
{
    public interface IWindowFactory
    {
        Window CreateWindow(string view);
    }
}
