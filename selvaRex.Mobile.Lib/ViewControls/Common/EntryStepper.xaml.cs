/*
 * Collects a four-part code through the fields step1 to step4, which unlock one at a time. A key
 * press in one field clears and enables the next field and moves focus to it. A tap on a field
 * clears it and every later field, and disables the later ones. A key press in step4 joins all
 * four texts and passes the result to FinishCommand. Focus resets the whole control to its
 * starting state.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class EntryStepper : StackLayout
{
    /// <summary>
    /// Bindable so a page can supply the command that receives the joined text. It has no default,
    /// so nothing runs until one is set.
    /// </summary>
    public static readonly BindableProperty FinishCommandProperty =
        BindableProperty.Create(nameof(FinishCommand), typeof(System.Windows.Input.ICommand), typeof(EntryStepper));

    public System.Windows.Input.ICommand FinishCommand
    {
        get { return (System.Windows.Input.ICommand)GetValue(FinishCommandProperty); }
        set { SetValue(FinishCommandProperty, value); }
    }

    /// <summary>
    /// Does nothing when no command is bound or CanExecute(null) returns false. Otherwise the
    /// command receives the joined text as its parameter.
    /// </summary>
    void OnFinish(string text)
    {
        if (FinishCommand is not null && FinishCommand.CanExecute(null))
        {
            FinishCommand.Execute(text);
        }
    }

    /// <summary>
    /// Starts with only step1 usable so input begins there. The key handlers then enable the later
    /// fields one by one.
    /// </summary>
    public EntryStepper()
    {
        InitializeComponent();

        step1.Focus();
        step2.IsEnabled = false;
        step3.IsEnabled = false;
        step4.IsEnabled = false;
    }

    /// <summary>
    /// Replaces the inherited Focus with one that also clears all four fields and returns them to
    /// the starting state, then returns the result of focusing step1.
    /// </summary>
    public bool Focus()
    {
        step1.Text = string.Empty;
        step2.Text = string.Empty;
        step3.Text = string.Empty;
        step4.Text = string.Empty;

        step1.IsEnabled = true;
        step2.IsEnabled = false;
        step3.IsEnabled = false;
        step4.IsEnabled = false;

        return step1.Focus();
    }

    /// <summary>
    /// Leaves step3 and step4 untouched, so any text already in them stays until step2 gets a key
    /// press or is tapped.
    /// </summary>
    async void step1_OnKeyPressed(object sender, KeyEventArgs e)
    {
        step2.Text = string.Empty;
        step2.IsEnabled = true;

        // The focus change goes through the main thread so it happens on the UI thread after the
        // field has been enabled.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step2.Focus();

        });
    }

    /// <summary>
    /// Tapping step1 restarts the whole entry with the same reset that Focus performs.
    /// </summary>
    async void step1_OnTapped(object sender, EventArgs e)
    {
        step1.Text = string.Empty;
        step2.Text = string.Empty;
        step3.Text = string.Empty;
        step4.Text = string.Empty;


        step1.IsEnabled = true;
        step2.IsEnabled = false;
        step3.IsEnabled = false;
        step4.IsEnabled = false;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step1.Focus();

        });
    }

    async void step2_OnKeyPressed(object sender, KeyEventArgs e)
    {
        step3.Text = string.Empty;
        step3.IsEnabled = true;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step3.Focus();
        });
    }

    /// <summary>
    /// Keeps step1's text and clears only this field and the ones after it, so the user can redo
    /// the code from the second part on.
    /// </summary>
    async void step2_OnTapped(object sender, EventArgs e)
    {
        step2.Text = string.Empty;
        step3.Text = string.Empty;
        step4.Text = string.Empty;


        step2.IsEnabled = true;
        step3.IsEnabled = false;
        step4.IsEnabled = false;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step2.Focus();

        });
    }

    async void step3_OnKeyPressed(object sender, KeyEventArgs e)
    {
        step4.Text = string.Empty;
        step4.IsEnabled = true;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step4.Focus();

        });
    }

    async void step3_OnTapped(object sender, EventArgs e)
    {
        step3.Text = string.Empty;
        step4.Text = string.Empty;

        step3.IsEnabled = true;
        step4.IsEnabled = false;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step3.Focus();

        });
    }

    /// <summary>
    /// Runs on each key press in step4. For parts 12, 34, 56 and 78 it passes 12345678 to
    /// FinishCommand.
    /// </summary>
    void step4_OnKeyPressed(object sender, KeyEventArgs e)
    {
        var text = step1.Text + step2.Text + step3.Text + step4.Text;

        OnFinish(text);
    }

    /// <summary>
    /// Clears only step4, because no field follows it.
    /// </summary>
    async void step4_OnTapped(object sender, EventArgs e)
    {
        step4.Text = string.Empty;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            step4.Focus();

        });
    }
}
