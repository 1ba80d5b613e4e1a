/*
 * Provides the shared open, close and error-reporting behavior for dialog view models. Show raises
 * IsDialogOpen, and WaitAsync lets a caller wait until Confirm or Cancel closes the dialog and
 * completes the pending task. Confirmed records which of the two ran. Errors are written to the
 * console and queued as a message dialog on SubNotificationManager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.Unix;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCore;
using System;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.ViewModels;

/// <summary>
/// Base class for all dialog view models.
/// </summary>
public partial class DialogViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isDialogOpen;

    protected AppControl control;

    protected DialogViewModel(AppControl control)
    {
        this.control = control;
    }

    [ObservableProperty]
    public partial bool Confirmed { get; set; }

    [ObservableProperty]
    public partial NotificationLightManager SubNotificationManager { get; set; } = new NotificationLightManager();

    /// <summary>
    /// Close completes this and Show replaces it, so one instance can be shown and awaited
    /// repeatedly. Call Show before WaitAsync, because awaiting after an earlier close without a
    /// new Show returns at once.
    /// </summary>
    private TaskCompletionSource closeTask = new TaskCompletionSource();

    public async Task WaitAsync()
    {
        await closeTask.Task;
    }

    public void Show()
    {
        if (closeTask.Task.IsCompleted)
        {
            closeTask = new TaskCompletionSource();
        }

        IsDialogOpen = true;
    }

    private void Close()
    {
        IsDialogOpen = false;
        // TrySetResult makes a second close harmless instead of throwing on an already completed
        // task.
        closeTask.TrySetResult();
    }

    [RelayCommand]
    protected void Confirm()
    {
        try
        {
            Confirmed = true;
            Close();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("Cannot close dialog '{0}'"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }

    [RelayCommand]
    protected void Cancel()
    {
        try
        {
            Confirmed = false;
            Close();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("Cannot close dialog '{0}'"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }

    protected void ShowErrorMessage(string message)
    {
        Console.WriteLine(message);

        SubNotificationManager.AddDialogViewModel(new MessageViewModel(control, Catalog.GetString("Error"), message));
    }
    /// <summary>
    /// Does the same as the one-argument overload, but also prints the full exception, including
    /// its stack trace, to the console.
    /// </summary>
    protected void ShowErrorMessage(string message, Exception ex)
    {
        Console.WriteLine(message);
        Console.WriteLine(ex.ToString());

        MessageViewModel needNewSamplesMessage = new MessageViewModel(control, Catalog.GetString("Error"), message);

        SubNotificationManager.AddDialogViewModel(needNewSamplesMessage);
    }
}
