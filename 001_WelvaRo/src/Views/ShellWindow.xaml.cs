/*
 * A shell window that uses ShellViewModel as its data context, runs its LoadedCommand and
 * UnloadedCommand on the window's load and unload, and hands out shellFrame for navigation.
 */
using System.Windows.Controls;

using WelvaRo.Contracts.Views;
using WelvaRo.ViewModels;

using MahApps.Metro.Controls;

namespace WelvaRo.Views;

public partial class ShellWindow : MetroWindow, IShellWindow
{
    public ShellWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        Loaded += (sender, e) => viewModel.LoadedCommand.Execute(null);
        Unloaded += (sender, e) => viewModel.UnloadedCommand.Execute(null);
    }

    public Frame GetNavigationFrame()
        => shellFrame;

    public void ShowWindow() => Show();

    public void CloseWindow() => Close();
}
