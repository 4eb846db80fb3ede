/*
 * Round-trips ApplicationSettings.Current through its ini file under the run's redirected config
 * folder. The finally block clears both settings for later tests.
 */
using Alreto.Revit.FamilyStudio.Services.Settings;

namespace FamilyStudio.Tests;

public class SettingsTests
{
    [Fact]
    public async Task SettingsWrittenByUpdatePropertyAreReadBackByLoad()
    {
        // The session is built only for what it sets up in the add-in; it is not used directly.
        new RevitSession();
        var settings = ApplicationSettings.Current;
        try
        {
            await settings.UpdateProperty(SettingType.AutomaticThumbnails, true);
            await settings.UpdateProperty(SettingType.ColumnOrder, new List<string> { "Name", "Category" });
            // The search is recursive because only the file name is known. Single asserts that
            // exactly one file was written.
            var file = Directory.GetFiles(Path.Combine(RevitSession.Root, "config"), "ApplicationSettings.ini", SearchOption.AllDirectories).Single();
            var written = File.ReadAllText(file);
            Assert.Contains("[FamilyStudioCore]", written);
            Assert.Contains("AutomaticThumbnails=True", written);

            // What a later session finds: the file as written, whatever this one changed since.
            await settings.UpdateProperty(SettingType.AutomaticThumbnails, false);
            await settings.UpdateProperty(SettingType.ColumnOrder, new List<string>());
            File.WriteAllText(file, written);
            // Load reads the restored text, so both values must match what was first written, not
            // the last updates.
            settings.Load();

            Assert.True(settings.AutomaticThumbnails);
            Assert.Equal(new[] { "Name", "Category" }, settings.ColumnOrder);
        }
        finally
        {
            await settings.UpdateProperty(SettingType.AutomaticThumbnails, false);
            await settings.UpdateProperty(SettingType.ColumnOrder, new List<string>());
        }
    }
}
