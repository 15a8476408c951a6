// Part of the plain stand-in of the Windows Phone platform: controls that hold their values and raise their events.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    /// <summary>
    /// Silverlight's SelectionMode also has Extended, which this stub leaves out.
    /// </summary>
    public enum SelectionMode { Single, Multiple }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        /// <summary>
        /// Always true here and no focus moves, while Silverlight's Focus moves focus to the
        /// control and returns false when it cannot take focus.
        /// </summary>
        public bool Focus() => true;
    }

    public class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get => content;
            set { Disown(content); content = value; Adopt(this, value); }
        }
        internal override IEnumerable<object> LogicalChildren => content == null ? Array.Empty<object>() : new[] { content };

        // An element that leaves a loaded tree is unloaded; one that enters it is loaded.
        internal static void Disown(object child)
        {
            if (child is FrameworkElement { IsLoaded: true } f) Xaml.XamlLoader.SetLoaded(f, false);
        }

        internal static void Adopt(DependencyObject parent, object child)
        {
            if (child is not FrameworkElement f) return;
            f.Parent = parent;
            if (parent is FrameworkElement p && p.IsLoaded && !f.IsLoaded) Xaml.XamlLoader.SetLoaded(f, true);
        }
    }

    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content
        {
            get => content;
            set { ContentControl.Disown(content); content = value; ContentControl.Adopt(this, value); }
        }
        internal override IEnumerable<object> LogicalChildren => content == null ? Array.Empty<object>() : new object[] { content };
    }

    public class Page : UserControl { }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject owner;
        internal UIElementCollection(DependencyObject owner) { this.owner = owner; }
        /// <summary>
        /// An element that already has a parent is simply taken over here, while Silverlight throws
        /// InvalidOperationException when an element is already the child of another.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            ContentControl.Adopt(owner, item);
        }
        protected override void RemoveItem(int index)
        {
            ContentControl.Disown(this[index]);
            base.RemoveItem(index);
        }
        protected override void ClearItems()
        {
            foreach (var item in this) ContentControl.Disown(item);
            base.ClearItems();
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<object> LogicalChildren => Children;
    }

    public class Grid : Panel
    {
        internal static readonly DependencyProperty RowProperty = DependencyProperty.Attached("Row");
        internal static readonly DependencyProperty ColumnProperty = DependencyProperty.Attached("Column");
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class RowDefinitionCollection : Collection<RowDefinition> { }
    public class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Canvas : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child
        {
            get => child;
            set { ContentControl.Disown(child); child = value; ContentControl.Adopt(this, value); }
        }
        internal override IEnumerable<object> LogicalChildren => child == null ? Array.Empty<object>() : new object[] { child };
    }

    public class TextBlock : FrameworkElement
    {
        private string text = "";
        public static readonly DependencyProperty TextProperty = DependencyProperty.Named("Text");
        public string Text
        {
            get => text;
            set => text = value ?? "";
        }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
    }

    public class TextBox : Control
    {
        private string text = "";
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// A change goes only through NotifyChanged here, because this stub has no TextChanged
        /// event, which Silverlight's TextBox raises on every change of its text.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                NotifyChanged(nameof(Text));
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        public double ExtentHeight => Content is FrameworkElement f ? f.ActualHeight : 0;
        public double ViewportHeight => ActualHeight;
        /// <summary>
        /// Does nothing here, so no offset changes, while Silverlight's ScrollViewer scrolls its
        /// content to the given offset.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { }
    }

    public class Button : ButtonBase { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        // Checking one radio button unchecks the others of its group (same name, or same parent without a name).
        protected override void OnChecked()
        {
            var root = (DependencyObject)this;
            while (root is FrameworkElement f && f.Parent != null) root = f.Parent;
            foreach (var rb in Xaml.XamlLoader.Descendants(root).OfType<RadioButton>())
                if (rb != this && rb.IsChecked == true && (GroupName != null ? rb.GroupName == GroupName : rb.GroupName == null && rb.Parent == Parent))
                    rb.IsChecked = false;
        }
    }

    public class Slider : RangeBase
    {
        public Slider() { Maximum = 10; }
    }

    public class ItemCollection : Collection<object>
    {
        private readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }
        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            ContentControl.Adopt(owner, item);
            owner.OnItemsChanged();
        }
        protected override void RemoveItem(int index)
        {
            ContentControl.Disown(this[index]);
            base.RemoveItem(index);
            owner.OnItemsChanged();
        }
        protected override void ClearItems()
        {
            foreach (var item in this) ContentControl.Disown(item);
            base.ClearItems();
            owner.OnItemsChanged();
        }
    }

    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        public ItemsControl() { Items = new ItemCollection(this); }
        /// <summary>
        /// Items stays editable while ItemsSource is set here, while in Silverlight Items becomes
        /// read-only then and changing it throws InvalidOperationException.
        /// </summary>
        public ItemCollection Items { get; }
        public DataTemplate ItemTemplate { get; set; }
        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged n) n.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        // Items follow the source (a copy: no item containers are generated).
        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Clear();
            if (itemsSource != null)
                foreach (var o in itemsSource) Items.Add(o);
        }
        internal virtual void OnItemsChanged() { }
        internal override IEnumerable<object> LogicalChildren => Items;
    }

    public class ListBox : Selector
    {
        public SelectionMode SelectionMode { get; set; }
        public IList SelectedItems { get; } = new List<object>();

        /// <summary>
        /// SelectionMode is not checked here, while Silverlight's SelectAll throws
        /// InvalidOperationException when the mode is Single.
        /// </summary>
        public void SelectAll()
        {
            var added = Items.Where(i => !SelectedItems.Contains(i)).ToList();
            foreach (var i in added) SelectedItems.Add(i);
            if (added.Count > 0) RaiseSelectionChanged(new List<object>(), added);
        }

        // Host hook: what touching the item at index does.
        internal void Touch(int index)
        {
            var item = Items[index];
            if (SelectionMode == SelectionMode.Single)
            {
                SelectedItem = item;
                return;
            }
            bool had = SelectedItems.Contains(item);
            if (had) SelectedItems.Remove(item); else SelectedItems.Add(item);
            SetSelectedSilently(SelectedItems.Count > 0 ? SelectedItems[0] : null);
            RaiseSelectionChanged(had ? new List<object> { item } : new List<object>(), had ? new List<object>() : new List<object> { item });
        }

        // Selections that are no longer among the items are dropped.
        internal override void OnItemsChanged()
        {
            foreach (var i in SelectedItems.Cast<object>().Where(i => !Items.Contains(i)).ToList()) SelectedItems.Remove(i);
            base.OnItemsChanged();
        }
    }

    public class ListBoxItem : ContentControl { }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        // Host hook: a finger on the button.
        internal virtual void RaiseClick()
        {
            if (IsEnabled) Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                NotifyChanged(nameof(IsChecked));
                // A change to null raises Unchecked here, while Silverlight's ToggleButton raises
                // Indeterminate for null and has IsThreeState, which this stub lacks.
                if (value == true)
                {
                    OnChecked();
                    Checked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                }
                else Unchecked?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected virtual void OnChecked() { }

        internal override void RaiseClick()
        {
            if (!IsEnabled) return;
            IsChecked = this is RadioButton ? true : IsChecked != true;
            base.RaiseClick();
        }
    }

    public class RangeBase : Control
    {
        private double value, minimum, maximum = 1;

        public double Minimum
        {
            get => minimum;
            set { minimum = value; if (maximum < value) maximum = value; Value = this.value; }
        }
        public double Maximum
        {
            get => maximum;
            set { maximum = Math.Max(value, minimum); Value = this.value; }
        }
        public double Value
        {
            get => value;
            set
            {
                var v = Math.Max(minimum, Math.Min(maximum, value));
                if (v == this.value) return;
                this.value = v;
                NotifyChanged(nameof(Value));
                // The arguments are made without the old and new values, which Silverlight's
                // ValueChanged passes in OldValue and NewValue.
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }
        public double SmallChange { get; set; } = 0.1;
        public double LargeChange { get; set; } = 1;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class Selector : ItemsControl
    {
        private object selectedItem;

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (value == null) (this as ListBox)?.SelectedItems.Clear(); // no item: no selection
                if (Equals(selectedItem, value)) return;
                var old = selectedItem;
                selectedItem = Items.Contains(value) ? value : null;
                RaiseSelectionChanged(old == null ? new List<object>() : new List<object> { old },
                    selectedItem == null ? new List<object>() : new List<object> { selectedItem });
            }
        }

        public int SelectedIndex
        {
            get => selectedItem == null ? -1 : Items.IndexOf(selectedItem);
            set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null;
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal void SetSelectedSilently(object item) => selectedItem = item;

        internal void RaiseSelectionChanged(IList removed, IList added) =>
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, added) { OriginalSource = this });

        internal override void OnItemsChanged()
        {
            if (selectedItem != null && !Items.Contains(selectedItem)) SelectedItem = null;
        }
    }

    public class Popup : FrameworkElement
    {
        private UIElement child;
        private bool isOpen;

        public UIElement Child
        {
            get => child;
            set { ContentControl.Disown(child); child = value; ContentControl.Adopt(this, value); }
        }

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (child is FrameworkElement f) Xaml.XamlLoader.SetLoaded(f, value);
                if (!value) Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only Closed exists here, while Silverlight's Popup also raises Opened when IsOpen
        /// becomes true.
        /// </summary>
        public event EventHandler Closed;

        internal override IEnumerable<object> LogicalChildren => child == null ? Array.Empty<object>() : new object[] { child };
    }
}
