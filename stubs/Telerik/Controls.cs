// Stand-in for the Telerik UI for WPF controls that the main program uses (not served by any
// registry here): each one is the WPF control it extends, with the members the program calls.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    internal static class NamespaceHolder
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadComboBox : ComboBox
    {
        /// <summary>Text holds the new choice before SelectionChanged is raised.</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            object item = SelectedItem;
            if (item != null)
            {
                if (item is ContentControl)
                {
                    item = ((ContentControl)item).Content;
                }
                else if (!string.IsNullOrEmpty(DisplayMemberPath))
                {
                    item = item.GetType().GetProperty(DisplayMemberPath).GetValue(item, null);
                }
                SetCurrentValue(TextProperty, Convert.ToString(item));
            }
            base.OnSelectionChanged(e);
        }
    }

    public class RadListBox : ListBox
    {
        /// <summary>The text of the selected item; null with no selection.</summary>
        public string Text
        {
            get
            {
                object item = SelectedItem is ContentControl ? ((ContentControl)SelectedItem).Content : SelectedItem;
                return item == null ? null : item.ToString();
            }
        }
    }

    public class RadBusyIndicator : ContentControl
    {
        /// <summary>
        /// In this stub IsBusy only disables the control and its content and shows no indicator.
        /// Telerik's RadBusyIndicator instead shows a busy overlay over the content.
        /// </summary>
        public bool IsBusy
        {
            get { return !IsEnabled; }
            set { IsEnabled = !value; }
        }
    }

    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public class GridViewItems
    {
        private readonly ItemCollection items;

        internal GridViewItems(ItemCollection items)
        {
            this.items = items;
        }

        public int ItemCount
        {
            get { return items.Count; }
        }

        public int IndexOf(object item)
        {
            return items.IndexOf(item);
        }
    }

    /// <summary>A grid over a WPF DataGrid, with Telerik's event shapes.</summary>
    public class RadGridView : ContentControl
    {
        private readonly DataGrid grid = new DataGrid();

        public event EventHandler<EventArgs> DataLoaded;

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        public RadGridView()
        {
            Content = grid;
            grid.SelectionChanged += (sender, e) =>
            {
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangeEventArgs(e.AddedItems, e.RemovedItems));
                }
            };
        }

        public IEnumerable ItemsSource
        {
            get { return grid.ItemsSource; }
            set
            {
                grid.ItemsSource = value;
                if (DataLoaded != null)
                {
                    DataLoaded(this, EventArgs.Empty);
                }
            }
        }

        public object SelectedItem
        {
            get { return grid.SelectedItem; }
            set { grid.SelectedItem = value; }
        }

        public object CurrentItem
        {
            get { return grid.CurrentItem; }
            set { grid.CurrentItem = value; }
        }

        public bool IsReadOnly
        {
            get { return grid.IsReadOnly; }
            set { grid.IsReadOnly = value; }
        }

        public DataGridSelectionMode SelectionMode
        {
            get { return grid.SelectionMode; }
            set { grid.SelectionMode = value; }
        }

        public GridViewItems Items
        {
            get { return new GridViewItems(grid.Items); }
        }

        public void ScrollIntoView(object item)
        {
            grid.ScrollIntoView(item);
        }

        public void BringIndexIntoView(int index)
        {
            if (index >= 0 && index < grid.Items.Count)
            {
                grid.ScrollIntoView(grid.Items[index]);
            }
        }

        public void UnselectAll()
        {
            grid.UnselectAll();
        }
    }

    public class Theme
    {
    }

    public class Windows7Theme : Theme
    {
    }

    public static class StyleManager
    {
        /// <summary>
        /// Setting a theme here changes nothing on screen. Telerik's StyleManager applies the theme
        /// to its controls.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }
    }
}
