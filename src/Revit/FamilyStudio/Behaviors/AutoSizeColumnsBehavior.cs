/*
 * When attached to a DataGrid, this behavior watches the ItemsSource dependency property through a
 * DependencyPropertyDescriptor. On each change it resets every column width to Auto, so the
 * columns size themselves to the new items. The descriptor is kept in a field so that OnDetaching
 * can remove the same handler that OnAttached added.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Alreto.Revit.FamilyStudio.Behaviors
{
    public class AutoSizeColumnsBehavior : Behavior<DataGrid>
    {
        private DependencyPropertyDescriptor _dependencyPropertyDescriptor;

        protected override void OnAttached()
        {
            base.OnAttached();
            _dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            _dependencyPropertyDescriptor?.AddValueChanged(AssociatedObject, OnItemsSourceChanged);
        }

        /// <summary>
        /// Removing the value-changed handler matters because the descriptor's registration keeps
        /// references to the grid and the handler; without the removal, both can outlive the
        /// detach.
        /// </summary>
        protected override void OnDetaching()
        {
            _dependencyPropertyDescriptor?.RemoveValueChanged(AssociatedObject, OnItemsSourceChanged);
            base.OnDetaching();
        }

        private void OnItemsSourceChanged(object? sender, EventArgs e)
        {
            AdjustColumnWidths();
        }

        private void AdjustColumnWidths()
        {
            // Guards against a call made when no grid is attached.
            if (AssociatedObject == null) return;

            foreach (var column in AssociatedObject.Columns)
            {
                column.Width = DataGridLength.Auto;
            }
        }
    }
}
