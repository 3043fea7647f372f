namespace Duenna.WPF.Interfaces
{
    /// <summary>
    /// Implement this interface to allow ViewModel to close the view it is associated with.
    /// </summary>
    public interface ICloseable
    {
        /// <summary>
        /// Closes the view.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// Implement this interface to allow ViewModel to close the view it is associated with and to work with the dialog result.
    /// </summary>
    public interface ICloseableAndResult : ICloseable
    {
        /// <summary>
        /// See Window.DialogResult property in WPF. Used in a ViewModel, implementing this interface, to set dialog's result
        /// and close Dialog (probably better to use with ShowDialog method).
        /// </summary>
        bool? DialogResult { get; set; }
    }
}
