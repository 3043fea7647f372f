/*
 * Maps a view name, compared case-insensitively, to a window type and builds a new instance
 * through its parameterless constructor on each call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Duenna.WPF.Interfaces;

namespace Duenna.WPF.Services
{
    internal class WindowFactory : IWindowFactory
    {
        private IDictionary<string, Type> views = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);

        public WindowFactory()
        {
            this.views.Add("Review", typeof(ReviewWindow));
            this.views.Add("Settings", typeof(SettingsView));
            this.views.Add("About", typeof(AboutView));
        }

        public Window CreateWindow(string view)
        {
            // A name that is not registered throws KeyNotFoundException from the dictionary
            // indexer.
            var type = views[view];
            return (Window)Activator.CreateInstance(type);
        }
    }
}
