// Stand-in for MaterialDesignThemes.Wpf, written for this project from the add-in's calls; not the original library.
// The add-in uses only the enum PackIconKind: OldStyleSwitchButton declares two dependency properties of this
// type whose defaults are the raw values (PackIconKind)3770 (left button) and (PackIconKind)3466 (right button).
// The member names below are this stand-in's own; any other value can still be cast from an int.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Icon kinds shown on buttons. Values are stable numbers; the add-in casts them from ints.</summary>
    public enum PackIconKind
    {
        None = 0,
        /// <summary>Symbol of a switch's right button (the add-in's default right symbol).</summary>
        SwitchRight = 3466,
        /// <summary>Symbol of a switch's left button (the add-in's default left symbol).</summary>
        SwitchLeft = 3770,
    }
}
