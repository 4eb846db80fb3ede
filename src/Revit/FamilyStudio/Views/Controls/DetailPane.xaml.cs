/*
 * Defines a detail pane user control whose only state is ViewModelPane, an untyped dependency
 * property that holds any object bound to it; no callback acts on its changes.
 */
namespace Alreto.Revit.FamilyStudio.Views.Controls;

using System.Windows;
using System.Windows.Controls;

/// <summary>
///     Interaction logic for DetailPane.xaml
/// </summary>
public partial class DetailPane : UserControl
{
    public static readonly DependencyProperty ViewModelPaneProperty = DependencyProperty.Register(
        nameof(ViewModelPane), typeof(object), typeof(DetailPane));

    public DetailPane()
    {
        InitializeComponent();
    }

    public object ViewModelPane
    {
        get => GetValue(ViewModelPaneProperty);
        set => SetValue(ViewModelPaneProperty, value);
    }
}
