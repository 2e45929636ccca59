// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Two lists (main items and option items) beside the content. Clicking an item selects it
    /// and runs the matching command with the item as parameter. The default template is in
    /// Themes/Generic.xaml and names its lists PART_Items and PART_OptionsItems.
    /// </summary>
    [TemplatePart(Name = ItemsPartName, Type = typeof(ListBox))]
    [TemplatePart(Name = OptionsItemsPartName, Type = typeof(ListBox))]
    public class HamburgerMenu : ContentControl
    {
        private const string ItemsPartName = "PART_Items";
        private const string OptionsItemsPartName = "PART_OptionsItems";

        private ListBox _items;
        private ListBox _optionsItems;

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(HamburgerMenu),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ItemCommandProperty =
            DependencyProperty.Register(nameof(ItemCommand), typeof(ICommand), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            DependencyProperty.Register(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty OptionsItemsSourceProperty =
            DependencyProperty.Register(nameof(OptionsItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedOptionsItemProperty =
            DependencyProperty.Register(nameof(SelectedOptionsItem), typeof(object), typeof(HamburgerMenu),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty OptionsItemCommandProperty =
            DependencyProperty.Register(nameof(OptionsItemCommand), typeof(ICommand), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty OptionsItemTemplateSelectorProperty =
            DependencyProperty.Register(nameof(OptionsItemTemplateSelector), typeof(DataTemplateSelector), typeof(HamburgerMenu), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ICommand ItemCommand
        {
            get => (ICommand)GetValue(ItemCommandProperty);
            set => SetValue(ItemCommandProperty, value);
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            set => SetValue(ItemTemplateSelectorProperty, value);
        }

        public IEnumerable OptionsItemsSource
        {
            get => (IEnumerable)GetValue(OptionsItemsSourceProperty);
            set => SetValue(OptionsItemsSourceProperty, value);
        }

        public object SelectedOptionsItem
        {
            get => GetValue(SelectedOptionsItemProperty);
            set => SetValue(SelectedOptionsItemProperty, value);
        }

        public ICommand OptionsItemCommand
        {
            get => (ICommand)GetValue(OptionsItemCommandProperty);
            set => SetValue(OptionsItemCommandProperty, value);
        }

        public DataTemplateSelector OptionsItemTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(OptionsItemTemplateSelectorProperty);
            set => SetValue(OptionsItemTemplateSelectorProperty, value);
        }

        public override void OnApplyTemplate()
        {
            _items?.RemoveHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnItemsMouseUp));
            _optionsItems?.RemoveHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnOptionsItemsMouseUp));

            base.OnApplyTemplate();

            _items = GetTemplateChild(ItemsPartName) as ListBox;
            _optionsItems = GetTemplateChild(OptionsItemsPartName) as ListBox;

            // handledEventsToo: the list box items may already have handled the mouse events.
            _items?.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnItemsMouseUp), true);
            _optionsItems?.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnOptionsItemsMouseUp), true);
        }

        private void OnItemsMouseUp(object sender, MouseButtonEventArgs e)
            => InvokeClickedItem(_items, e, SelectedItemProperty, ItemCommand);

        private void OnOptionsItemsMouseUp(object sender, MouseButtonEventArgs e)
            => InvokeClickedItem(_optionsItems, e, SelectedOptionsItemProperty, OptionsItemCommand);

        /// <summary>
        /// In this stub, a click only sets the selection and runs the command, with the clicked
        /// item always as its parameter. MahApps' HamburgerMenu also raises ItemClick and
        /// ItemInvoked events and has an ItemCommandParameter property, and has pane members such
        /// as IsPaneOpen; none of these exist here.
        /// </summary>
        private void InvokeClickedItem(ListBox list, MouseButtonEventArgs e, DependencyProperty selectedProperty, ICommand command)
        {
            if (list == null || e.OriginalSource is not DependencyObject source)
            {
                return;
            }

            if (ItemsControl.ContainerFromElement(list, source) is not ListBoxItem container)
            {
                return;
            }

            var item = list.ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Selection is in place before the command runs, so the command may read it.
            SetCurrentValue(selectedProperty, item);

            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }
}
