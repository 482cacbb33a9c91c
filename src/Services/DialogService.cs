/*
 * Builds and shows modal message boxes owned by the main window. Each method fills a
 * MessageBoxWindow's title, message and button captions with localized text, and wires each button
 * to a command that sets the dialog result and closes the window. ShowDialog blocks until the
 * window closes, then the method reports whether the result is true.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using EmbeddedUI.Views;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace EmbeddedUI.Services
{
    [ExcludeFromCodeCoverage]
    public class DialogService : IDialogService
    {
        private readonly IStringLocalizer _stringLocalizer;
        private readonly Window _mainWindow;

        public DialogService(IStringLocalizer stringLocalizer, MainWindow mainWindow)
        {
            _stringLocalizer = stringLocalizer;
            _mainWindow = mainWindow;
        }

        public bool YesNoMessageBox(LocalizedString title, LocalizedString message)
        {
            var window = new MessageBoxWindow
            {
                Owner = _mainWindow
            };
            // The yes/no box trims leading whitespace from the title, while the OK box assigns the
            // title unchanged.
            window.TitleText.Text = title.Value.TrimStart();
            window.Message.Text = message;
            window.Button1.Content = _stringLocalizer.GetString("MsgBox_Yes");
            // The lambda parameter shadows the local window and receives that same instance
            // through the CommandParameter set below.
            window.Button1.Command = new RelayCommand<MessageBoxWindow>((window) =>
            {
                window.DialogResult = true;
                window.Close();
            });
            window.Button1.CommandParameter = window;
            window.Button2.Content = _stringLocalizer.GetString("MsgBox_No");
            window.Button2.Command = new RelayCommand<MessageBoxWindow>((window) =>
            {
                window.DialogResult = false;
                window.Close();
            });
            window.Button2.CommandParameter = window;

            window.ShowDialog();

            // DialogResult is a nullable bool, so comparing it with true turns both null and false
            // into false.
            return window.DialogResult == true;
        }

        public bool OkMessageBox(LocalizedString title, LocalizedString message)
        {
            var window = new MessageBoxWindow
            {
                Owner = _mainWindow
            };
            window.TitleText.Text = title;
            window.Message.Text = message;
            window.Button1.Content = _stringLocalizer.GetString("MsgBox_Ok");
            window.Button1.Command = new RelayCommand<MessageBoxWindow>((window) =>
            {
                window.DialogResult = true;
                window.Close();
            });
            window.Button1.CommandParameter = window;
            // Removing the second button leaves OK as the only button in the panel.
            window.ButtonPanel.Children.Remove(window.Button2);

            window.ShowDialog();

            return window.DialogResult == true;
        }
    }
}
