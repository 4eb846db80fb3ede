/*
 * Wraps a DataGrid named DataGridItemContent in a user control and exposes its columns, items,
 * selection, styles and commands as dependency properties. OnApplyTemplate appends the columns
 * from ColumnElements after any columns the grid already has. The grid column at index 0 holds the
 * row checkboxes and is shown only in Extended selection mode. Grid selection changes are copied
 * onto each row's checkbox, published through SelectedElements and raised again as this control's
 * SelectionChanged event, while clicks on row checkboxes and the header checkbox drive row
 * selection the other way. Column reorders are reported as SortMemberPath arrays through
 * ReorderedColumnsHandler, RestoreColumnOrder applies such a list back, and double clicks are
 * detected by timing left-button presses.
 */
using Alreto.Common.WPFEssentials.Helpers;
using Alreto.Revit.FamilyStudio.Models.Contractors;

namespace Alreto.Revit.FamilyStudio.Views.Controls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

public sealed partial class DataGridItems
{
    /// <summary>
    ///     DataGrid
    /// </summary>
    public static readonly DependencyProperty DataGridStyleProperty = DependencyProperty.Register(
        nameof(DataGridStyle), typeof(Style), typeof(DataGridItems));

    /// <summary>
    ///     DataGrid
    /// </summary>
    public static readonly DependencyProperty DataGridRowStyleProperty = DependencyProperty.Register(
        nameof(DataGridRowStyle), typeof(Style), typeof(DataGridItems));

    /// <summary>
    /// The default collection in this metadata is a single instance shared by every DataGridItems
    /// that never assigns the property.
    /// </summary>
    public static readonly DependencyProperty ColumnElementsProperty = DependencyProperty.Register(
        nameof(ColumnElements),
        typeof(ObservableCollection<DataGridColumn>), typeof(DataGridItems),
        new FrameworkPropertyMetadata(new ObservableCollection<DataGridColumn>()));

    /// <summary>
    /// Defaults to an empty sequence so OnApplyTemplate can call Any() before a binding supplies
    /// items; a null from a binding is still guarded there.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceElementsProperty = DependencyProperty.Register(
        nameof(ItemsSourceElements),
        typeof(IEnumerable<IDataGridItem>),
        typeof(DataGridItems),
        new FrameworkPropertyMetadata(Enumerable.Empty<IDataGridItem>()));

    /// <summary>
    /// Starts null here and becomes an empty ObservableCollection in the constructor; after the
    /// first grid selection change it holds the list returned by the grid's SelectedItems.
    /// </summary>
    public static readonly DependencyProperty SelectedElementsProperty =
        DependencyProperty.Register(
            nameof(SelectedElements), typeof(IList), typeof(DataGridItems),
            new PropertyMetadata(null));

    /// <summary>
    /// Set to the first item when the template is applied, and passed as the parameter of
    /// DoubleClickHandler.
    /// </summary>
    public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register(
        nameof(SelectedElement), typeof(IDataGridItem), typeof(DataGridItems),
        new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty DragAndDropHandlerProperty =
        DependencyProperty.Register(nameof(DragAndDropHandler), typeof(object), typeof(DataGridItems));

    /// <summary>
    ///     Selection Mode
    /// </summary>
    public static readonly DependencyProperty DataGridSelectionModeProperty =
        DependencyProperty.Register(
            nameof(DataGridSelectionMode), typeof(DataGridSelectionMode), typeof(DataGridItems),
            new PropertyMetadata(DataGridSelectionMode.Single, OnSelectionModeChanged));

    public static readonly DependencyProperty IsDetailsPanelModeProperty = DependencyProperty.Register(
        nameof(IsDetailsPanelMode), typeof(bool), typeof(DataGridItems),
        new PropertyMetadata(OnDetailsPanelModeCallBack));

    /// <summary>
    ///     IDataGridItem command bind to double click event. Executed in MouseDown event.
    /// </summary>
    public static readonly DependencyProperty DoubleClickHandlerProperty =
        DependencyProperty.Register(
            nameof(DoubleClickHandler), typeof(ICommand), typeof(DataGridItems),
            new PropertyMetadata(null));

    /// <summary>
    ///     IDataGridItem command bind to column reorder event.
    /// </summary>
    public static readonly DependencyProperty ReorderedColumnsHandlerProperty =
        DependencyProperty.Register(
            nameof(ReorderedColumnsHandler), typeof(ICommand), typeof(DataGridItems),
            new PropertyMetadata(null));

    /// <summary>
    /// Registered under the name Selection and backing the private Selection property. Assigning it
    /// raises this control's SelectionChanged with the old value as removed items and the new value
    /// as added items, so both must be an IList or null.
    /// </summary>
    public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.Register(
        nameof(Selection), typeof(object), typeof(DataGridItems),
        new FrameworkPropertyMetadata(null, OnSelectionChanged));

    /// <summary>
    ///     The tracked time of lastClick.
    /// </summary>
    private DateTime _lastClickTime;

    /// <summary>
    /// Filled by ColCheckBox_Loaded with the header checkbox; UpdateHeaderCheckBox still checks for
    /// null because nothing is assigned until that checkbox loads.
    /// </summary>
    private CheckBox _headerCheckBox = default!;


    /// <summary>
    /// The null check covers changes made before InitializeComponent has created the grid. The work
    /// is queued on the dispatcher and preceded by a layout pass, after which Extended shows the
    /// checkbox column and any other mode hides it.
    /// </summary>
    private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGridItems control) return;
        if (control.DataGridItemContent is null) return;
        control.Dispatcher.BeginInvoke(new Action(() =>
        {
            control.UpdateLayout();
            bool isExtended = (DataGridSelectionMode)e.NewValue == DataGridSelectionMode.Extended;
            control.ToggleSelectionColumnVisibility(isExtended);
        }));
    }

    /// <summary>
    /// Only the column at index 0 is touched; with no columns yet this does nothing.
    /// </summary>
    private void ToggleSelectionColumnVisibility(bool isVisible)
    {
        if (DataGridItemContent.Columns.Count > 0)
        {
            DataGridItemContent.Columns[0].Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private static void OnDetailsPanelModeCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        // Only a change to false acts, sizing the details pane column to Auto; a change to true is
        // ignored here.
        if (e.NewValue is not false) return;

        if (sender is not DataGridItems dgRoot) return;
        dgRoot.DetailPaneColumnDefinition.Width = GridLength.Auto;
    }

    public bool IsDetailsPanelMode
    {
        get => (bool)GetValue(IsDetailsPanelModeProperty);
        set => SetValue(IsDetailsPanelModeProperty, value);
    }

    /// <summary>
    ///     DataGridSelectionMode
    /// </summary>
    public DataGridSelectionMode DataGridSelectionMode
    {
        get => (DataGridSelectionMode)GetValue(DataGridSelectionModeProperty);
        set => SetValue(DataGridSelectionModeProperty, value);
    }

    public ObservableCollection<DataGridColumn> ColumnElements
    {
        get => (ObservableCollection<DataGridColumn>)GetValue(ColumnElementsProperty);
        set => SetValue(ColumnElementsProperty, value);
    }

    /// <summary>
    /// Each saved name's position becomes the DisplayIndex of the column whose SortMemberPath
    /// matches it: for Size, Name, Size gets 0 and Name gets 1. Unmatched names are skipped,
    /// unlisted columns keep their index, and a null or empty list does nothing. Applied before
    /// OnApplyTemplate, these indexes set the order in which the columns are added to the grid.
    /// </summary>
    public void RestoreColumnOrder(List<string> columns)
    {
        if (columns == null || columns.Any() != true) return;
        for (var i = 0; i < columns.Count; i++)
        {
            var column =ColumnElements.FirstOrDefault(c =>c.SortMemberPath.ToString() == columns[i]);
            if (column != null)
                column.DisplayIndex = i;
        }
    }

    /// <summary>
    ///     DataGrid
    /// </summary>
    public Style DataGridRowStyle
    {
        get => (Style)GetValue(DataGridRowStyleProperty);
        set => SetValue(DataGridRowStyleProperty, value);
    }

    /// <summary>
    ///     DataGrid
    /// </summary>
    public Style DataGridStyle
    {
        get => (Style)GetValue(DataGridStyleProperty);
        set => SetValue(DataGridStyleProperty, value);
    }

    public IList SelectedElements
    {
        get => (IList)GetValue(SelectedElementsProperty);
        set => SetValue(SelectedElementsProperty, value);
    }

    public IEnumerable<IDataGridItem> ItemsSourceElements
    {
        get => (IEnumerable<IDataGridItem>)GetValue(ItemsSourceElementsProperty);
        set => SetValue(ItemsSourceElementsProperty, value);
    }

    public IDataGridItem SelectedElement
    {
        get => (IDataGridItem)GetValue(SelectedElementProperty);
        set => SetValue(SelectedElementProperty, value);
    }

    public object DragAndDropHandler
    {
        get => GetValue(DragAndDropHandlerProperty);
        set => SetValue(DragAndDropHandlerProperty, value);
    }

    public event SelectionChangedEventHandler SelectionChanged;

    private object Selection
    {
        get => GetValue(SelectionChangedProperty);
        set => SetValue(SelectionChangedProperty, value);
    }

    /// <summary>
    ///     IDataGridItem command bind to columnReorder event.
    /// </summary>
    public ICommand ReorderedColumnsHandler
    {
        get => (ICommand)GetValue(ReorderedColumnsHandlerProperty);
        set => SetValue(ReorderedColumnsHandlerProperty, value);
    }

    /// <summary>
    ///     IDataGridItem command bind to double click event. Executed in MouseDown event.
    /// </summary>
    public ICommand DoubleClickHandler
    {
        get => (ICommand)GetValue(DoubleClickHandlerProperty);
        set => SetValue(DoubleClickHandlerProperty, value);
    }

    private static void OnSelectionChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var control = (DataGridItems)d;
        var newSelectionChangedEventArgs = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
            (IList)e.OldValue, (IList)e.NewValue);
        control.OnSelectionChanged(newSelectionChangedEventArgs);
    }

    private void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    /// <summary>
    /// The per-instance collections are assigned before InitializeComponent, so XAML bindings and
    /// the template see this control's own lists rather than the shared metadata defaults.
    /// </summary>
    public DataGridItems()
    {
        ColumnElements = new ObservableCollection<DataGridColumn>();
        SelectedElements = new ObservableCollection<IDataGridItem>();
        DataGridSelectionMode = DataGridSelectionMode.Single;
        InitializeComponent();
    }

    public override void OnApplyTemplate()
    {
        // With no columns nothing else runs here, including the selection of the first item and
        // the base call.
        if (!ColumnElements.Any())
        {
            return;
        }

        ToggleSelectionColumnVisibility(DataGridSelectionMode == DataGridSelectionMode.Extended);

        // Columns are added in ascending DisplayIndex order, so a saved order of 2,0,1 is restored
        // as 0,1,2 after the fixed checkbox column. The copy means the loop does not enumerate the
        // bound collection while adding. ColumnElements is used for bindings to keep the
        // DisplayIndex updated through the View Model.
        foreach (DataGridColumn c in new ObservableCollection<DataGridColumn>(ColumnElements.OrderBy(x => x.DisplayIndex)))
        {
            DataGridItemContent.Columns.Add(c);
        }

        if (ItemsSourceElements is not null && ItemsSourceElements.Any())
        {
            // Preselects the first item so SelectedElement, and with it the double-click
            // parameter, has a value from the start.
            SelectedElement = ItemsSourceElements.First();
        }

        base.OnApplyTemplate();
    }


    private async void DataGridItemContent_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes that bubble up from ComboBox editors inside cells are ignored, so they
        // do not replace the grid selection.
        if ((e.OriginalSource is ComboBox) || sender is not DataGrid dataGrid)
        {
            return;
        }

        // In any mode other than Single, each enabled row checkbox is set to match the items added
        // to or removed from the selection; FindDataGridRow scrolls rows that are not realized
        // into view first.
        if (dataGrid.SelectionMode is not DataGridSelectionMode.Single)
        {
            foreach (var selected in e.AddedItems)
            {
                if (GetCheckBoxFromItemSource(dataGrid, selected) is { IsEnabled: true } cbSelected)
                {
                    cbSelected.IsChecked = true;
                }
            }

            foreach (var removeSelected in e.RemovedItems)
            {
                if (GetCheckBoxFromItemSource(dataGrid, removeSelected) is { IsEnabled: true } cbSelected)
                {
                    cbSelected.IsChecked = false;
                }
            }
        }

        // SelectedElements is replaced by the grid's SelectedItems list on every change, and the
        // event is marked handled so it stops bubbling; listeners receive it again through this
        // control's SelectionChanged.
        SelectedElements = dataGrid.SelectedItems;
        e.Handled = true;

        OnSelectionChanged(e);
    }

    /// <summary>
    /// Finds the checkbox inside the first cell of the item's row, and returns null when the row or
    /// that cell has no generated container.
    /// </summary>
    private CheckBox? GetCheckBoxFromItemSource(DataGrid dataGrid, object selectedItem)
    {
        DataGridRow? row = FindDataGridRow(dataGrid, selectedItem);
        if (row is null)
        {
            return null;
        }

        DataGridCell? cell = GetCell(row, 0);
        if (cell is null)
        {
            return null;
        }

        return cell.FindChildOfType<CheckBox>();
    }

    private DataGridCell? GetCell(DataGridRow row, int column)
    {
        if (row is not null)
        {
            // Cells live under the row's DataGridCellsPresenter; ContainerFromIndex gives null for
            // a cell that has not been generated, and the cast passes that null through.
            DataGridCellsPresenter? presenter = row.FindChildOfType<DataGridCellsPresenter>();
            if (presenter is null)
            {
                return null;
            }

            return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
        }

        return null;
    }

    private DataGridRow? FindDataGridRow(DataGrid dataGrid, object item)
    {
        // With row virtualization an off-screen item has no container yet. A layout pass and
        // ScrollIntoView generate one before a second lookup, which also scrolls the grid to that
        // item; null can still be returned.
        var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(item);

        if (row is null)
        {
            dataGrid.UpdateLayout();
            dataGrid.ScrollIntoView(item);
            row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(item);
        }

        return row;
    }


    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Two presses at most 160 ms apart count as a double click: presses at 0 ms and 120 ms run
        // DoubleClickHandler with SelectedElement, while presses at 0 ms and 200 ms do not. A
        // third press 100 ms after the second also fires, because only the previous press is
        // compared.
        var thisClick = DateTime.Now;
        // If double clicked, then execute a command.
        if ((thisClick - _lastClickTime).TotalMilliseconds <= 160 && SelectedElement != null)
        {
            DoubleClickHandler?.Execute(SelectedElement);
        }

        _lastClickTime = thisClick;
    }

    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        var cb = (CheckBox)sender;
        // An indeterminate value counts as checked, so the row is selected only when IsChecked
        // reads false as the event arrives.
        if (cb.IsChecked ?? true)
        {
            return;
        }

        cb.FindParentOfType<DataGridRow>().IsSelected = true;

        e.Handled = true;
    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        var cb = (CheckBox)sender;
        // An indeterminate value counts as unchecked, so the row is deselected only when IsChecked
        // reads true as the event arrives.
        if (!(cb.IsChecked ?? false))
        {
            return;
        }

        cb.FindParentOfType<DataGridRow>().IsSelected = false;

        e.Handled = true;
    }

    private void DataGridItemContent_OnColumnReordered(object sender, DataGridColumnEventArgs e)
    {
        if (ReorderedColumnsHandler == null)
        {
            return;
        }

        // Names every grid column, including the one at index 0, by SortMemberPath in display
        // order. With the checkbox column at 0, Name at 1 and Size at 2, the result is the
        // checkbox column's path, then Name, then Size, which is the format RestoreColumnOrder
        // takes back.
        string[] columns = DataGridItemContent.Columns.OrderBy(c => c.DisplayIndex)
                                                  .Select(c => c.SortMemberPath.ToString()).ToArray();

        ReorderedColumnsHandler.Execute(columns);
    }

    private void UpdateHeaderCheckBox()
    {
        if (_headerCheckBox == null)
        {
            return; // Return early if checkbox is not available
        }

        var columnCheckboxes = GetCheckBoxes();
        // The header's handlers are detached while its value is set, so the assignment does not
        // select or deselect every row through Column_CheckBox_Checked or
        // Column_CheckBox_Unchecked. With no row checkboxes, All returns true and the header ends
        // up checked.
        UnSubscribeColumnCheckBox(_headerCheckBox);
        _headerCheckBox.IsChecked = columnCheckboxes.All(cb => cb.IsChecked.Value);
        SubscribeColumnCheckBox(_headerCheckBox);
    }
    
    private List<CheckBox> GetCheckBoxes()
    {
        DataGrid dataGrid = DataGridItemContent;
        // Virtualization is switched off and a layout pass is run so that every item has a
        // container, not only the visible ones; afterwards virtualization is set back to true
        // whatever it was before.
        VirtualizingPanel.SetIsVirtualizing(dataGrid, false);
        dataGrid.UpdateLayout();

        List<CheckBox> checkBoxes = new List<CheckBox>();

        foreach (var item in dataGrid.ItemsSource)
        {
            var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(item);
            
            if (row is not null)
            { 
                // Collects every CheckBox in the row's visual tree, not just the one in the first
                // column.
                checkBoxes.AddRange(FindVisualChildren<CheckBox>(row));
            }
        }

        VirtualizingPanel.SetIsVirtualizing(dataGrid, true);
        return checkBoxes;
    }

    /// <summary>
    /// Walks the visual tree depth first and yields each match before its descendants, including
    /// matches nested inside other matches. Results are produced lazily, and a null root yields
    /// nothing.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
        if (depObj is not null)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                if (child is not null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
    }

    private void Column_CheckBox_Checked(object sender, RoutedEventArgs e)
    {
        // Selects the row of every enabled checkbox; rows whose checkbox is disabled keep their
        // current selection.
        this.GetCheckBoxes().ForEach(cb =>
        {
            if (!cb.IsEnabled) return;

            var row = cb.FindParentOfType<DataGridRow>();
            if (row is not null)
                row.IsSelected = true;
        });
    }

    private void Column_CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        // Deselects the row of every enabled checkbox; disabled ones are left as they are.
        this.GetCheckBoxes().ForEach(cb =>
        {
            if (!cb.IsEnabled) return;

            var row = cb.FindParentOfType<DataGridRow>();
            if (row is not null)
                row.IsSelected = false;
        });
    }

    private void UnSubscribeColumnCheckBox(CheckBox checkBox)
    {
        checkBox.Unchecked -= Column_CheckBox_Unchecked;
        checkBox.Checked -= Column_CheckBox_Checked;
    }

    /// <summary>
    /// Reattaches the header handlers after UpdateHeaderCheckBox has changed the header's value.
    /// </summary>
    private void SubscribeColumnCheckBox(CheckBox checkBox)
    {
        checkBox.Unchecked += Column_CheckBox_Unchecked;
        checkBox.Checked += Column_CheckBox_Checked;
    }

    private void ColCheckBox_Loaded(object sender, RoutedEventArgs e)
    {
        // Each load overwrites the stored reference, so UpdateHeaderCheckBox updates the header
        // checkbox that loaded most recently.
        _headerCheckBox = (CheckBox)sender;
    }

    private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // The checkbox is toggled here by hand, and the press is marked handled in finally,
            // even if the cast fails, so the checkbox's own click handling does not toggle it a
            // second time.
            var cb = (CheckBox)sender;
            var parent = cb.FindParentOfType<DataGridRow>();

            // Negating a nullable bool leaves null as null, so an indeterminate checkbox stays
            // indeterminate and its row's selection is not changed.
            cb.IsChecked = !cb.IsChecked;

            if (cb.IsChecked.HasValue && parent is not null)
                parent.IsSelected = cb.IsChecked.Value;
        }
        finally
        {
            e.Handled = true;
        }
    }
}
