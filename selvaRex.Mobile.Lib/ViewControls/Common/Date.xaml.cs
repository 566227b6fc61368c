/*
 * Shows a nullable date as two labels: a two-digit day and an abbreviated month name. Setting
 * Value, directly or through its two-way binding, runs ValueChanged, which writes both labels, and
 * a null value empties them.
 */
using FluentValidation.Validators;
using System;

namespace selvaRex.Mobile.Lib.ViewControls.Common;

public partial class Date : VerticalStackLayout
{
    public static readonly BindableProperty TextColorProperty
            = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Date));

    /// <summary>
    /// Defaults to null, so the labels stay blank until a date arrives; the callback runs only when
    /// the stored value changes.
    /// </summary>
    public static readonly BindableProperty ValueProperty
           = BindableProperty.Create(nameof(Value), typeof(DateTime?), typeof(Date), null, BindingMode.TwoWay, propertyChanged: ValueChanged);
    public Date()
	{
		InitializeComponent();

	}

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public DateTime? Value
    {
        get => (DateTime?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void ValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var date = (Date)bindable;

        // For 5 March the labels read "05" and the current culture's short month name, such as
        // "Mar".
        if (newValue is DateTime dt)
        {
            date.day.Text = $"{dt:dd}";
            date.month.Text = $"{dt:MMM}";
        }
        else
        {
            date.day.Text = string.Empty;
            date.month.Text = string.Empty;
        }
    }
}
