/*
 * Mirrors MessageBoxImage. Several members share a number as in WPF (Hand, Stop and Error;
 * Exclamation and Warning; Asterisk and Information), so those members compare equal.
 */
using System.Windows;

namespace Duenna.WPF.Services
{
    public enum DialogIcon
    {
        Asterisk = MessageBoxImage.Asterisk,
        Error = MessageBoxImage.Error,
        Exclamation = MessageBoxImage.Exclamation,
        Hand = MessageBoxImage.Hand,
        Information = MessageBoxImage.Information,
        None = MessageBoxImage.None,
        Question = MessageBoxImage.Question,
        Stop = MessageBoxImage.Stop,
        Warning = MessageBoxImage.Warning
    }
}
