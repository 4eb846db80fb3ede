// Stand-in for MaterialDesignColors, written for this project from the add-in's calls; not the original library.
// The add-in only imports the namespace (`using MaterialDesignColors;` in LoadFamilyView.xaml.cs) and uses no type
// from it, so the namespace lives in this assembly with one small type that gives it a reason to exist.
namespace MaterialDesignColors
{
    /// <summary>A named colour given as an ARGB hex string such as "#FF2196F3".</summary>
    public sealed class Hue
    {
        public Hue(string name, string hex)
        {
            Name = name;
            Hex = hex;
        }

        public string Name { get; }

        public string Hex { get; }

        public override string ToString() => $"{Name} {Hex}";
    }
}
