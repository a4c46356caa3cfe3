/*
 * Base types for the dialogs. One is a view model that raises change notifications and takes its
 * window title from the product name. The other is an abstract window that holds a dialog result
 * and applies common placement. Subclasses notify from their setters and call
 * base.InitializeComponent after loading their XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melsano.WebPkiCore.Gui
{
    public class BaseGuiViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string WindowTitle
        {
            get
            {
                return BuildConfig.ProductDisplayName;
            }
        }

        /// <summary>
        /// Uses the type's default equality comparer. It assigns, notifies and returns true only
        /// when the value differs, and the compiler fills in the caller's property name.
        /// </summary>
        protected bool RaiseAndSetIfChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }

            return false;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class BaseWindow : Window
    {
        internal static readonly string ClassId = "FFWd0Hw2s/i5iCykvg41wA==";
        public DialogResults Result { get; protected set; }

        protected virtual void InitializeComponent()
        {
           
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
        }
    }
}
