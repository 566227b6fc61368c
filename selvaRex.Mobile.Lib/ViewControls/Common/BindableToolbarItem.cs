/*
 * Adds a bindable visibility switch to a toolbar item. It inserts the item into, or removes it
 * from, its page's ToolbarItems list whenever the value or the parent changes.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.ViewControls.Common
{
    class BindableToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Defaults to true and binds two-way. Each change calls RefreshVisibility with the new
        /// value.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create("IsVisible", typeof(bool), typeof(BindableToolbarItem), true, BindingMode.TwoWay, null, OnIsVisibleChanged);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Reapplies the current value once the item is attached. A change made while it had no
        /// parent was skipped.
        /// </summary>
        protected override void OnParentChanged()
        {
            base.OnParentChanged();
            RefreshVisibility(IsVisible);
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            (bindable as BindableToolbarItem).RefreshVisibility((bool)newvalue);
        }

        void RefreshVisibility(bool visible)
        {
            // The parent must be a ContentPage. Add and remove are queued on the dispatcher after
            // the Contains check, not run inline.
            if (Parent == null)
                return;
            IList<ToolbarItem> toolbarItems = ((ContentPage)Parent).ToolbarItems;
            if (visible && !toolbarItems.Contains(this))
            {
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    toolbarItems.Add(this);
                });
            }
            else if (!visible && toolbarItems.Contains(this))
            {
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    toolbarItems.Remove(this);
                });
            }
        }
    }
}
