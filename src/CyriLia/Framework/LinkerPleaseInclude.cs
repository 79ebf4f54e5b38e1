/*
 * Touches widget events and properties, collection and property change events, ICommand members
 * and the MvxPropertyInjector constructor in code that the Xamarin linker can see. This keeps
 * these members in a linked build, because MvvmCross data binding reaches them through reflection.
 * Each lambda only reads or writes the member it names.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Specialized;

using Android.Widget;
using Android.App;
using Java.Lang;

using MvvmCross.IoC;

namespace CyriLia.Framework
{
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            button.Click += (object sender, System.EventArgs e) =>
            {
                // Appending an empty string reads and writes Text without changing its value.
                button.Text = button.Text + "";
            };
        }

        public void Include(CheckBox checkBox)
        {
            checkBox.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
            {
                // Reads and writes Checked so both accessors are referenced.
                checkBox.Checked = !checkBox.Checked;
            };
        }

        public void Include(Switch @switch)
        {
            @switch.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
            {
                @switch.Checked = !@switch.Checked;
            };
        }
        public void Include(Android.Views.View view)
        {
            view.Click += (object s, System.EventArgs e) =>
            {
                view.ContentDescription = view.ContentDescription + "";
            };
        }
        public void Include(TextView text)
        {
            text.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                text.Text = text.Text + "";
            };

            text.Hint = text.Hint + "";
        }

        public void Include(CheckedTextView text)
        {
            text.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                text.Text = text.Text + "";
            };

            text.Hint = text.Hint + "";
        }

        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
            {
                cb.Checked = !cb.Checked;
            };
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (object sender, SeekBar.ProgressChangedEventArgs args) =>
            {
                // References the Progress getter and setter.
                sb.Progress = sb.Progress + 1;
            };
        }

        public void Include(Activity act)
        {
            act.Title = act.Title + "";
        }


        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                // Formats every property of the event arguments so each getter is referenced; the
                // resulting string is discarded.
                string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
            };
        }

        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (object s, System.EventArgs e) =>
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // Refers to MvxPropertyInjector's public constructor so that it stays in a linked
            // build.
            injector = new MvxPropertyInjector();
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var test = e.PropertyName;
            };
        }
    }
}
