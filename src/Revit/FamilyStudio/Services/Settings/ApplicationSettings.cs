/*
 * Keeps the FamilyStudio options in one shared instance backed by an INI-style text file, where a
 * bracketed line names a section and each line below it holds key=value. Load reads the file into
 * the nested section dictionary, then copies the known keys of the FamilyStudioCore section into
 * typed properties: flags through Boolean.Parse and lists as JSON arrays. UpdateProperty goes the
 * other way: it sets one property, stores its text under the key named after the setting, and
 * rewrites the whole file through Save. Call Load before reading the properties. Keys absent from
 * the file leave the defaults in place, and the list properties then stay null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Alreto.Revit.PluginsInfo;
using Newtonsoft.Json;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Services.Settings;

public class ApplicationSettings
{
    /// <summary>
    /// Full path of the settings file, fixed once in the constructor from the per-version
    /// application data folder.
    /// </summary>
    private readonly string _filePath;
    private const string FileName = "ApplicationSettings.ini";
    private const string DefaultSection = "FamilyStudioCore";
    private const Formatting FormattingJson = Formatting.None;
    /// <summary>
    /// Guards creation of the shared instance in Current.
    /// </summary>
    private static readonly object SyncRoot = new();

    /// <summary>
    /// Created lazily by Current and null until first access.
    /// </summary>
    private static ApplicationSettings? _instance;

    /// <summary>
    /// Дополнительные настройки , для корректной работы только FamilyStudio
    /// Дополнительные события: например - Доп Связи,проекты , которые надо исключить при просмотре
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>?> _sections = new();

    /// <summary>
    /// Projects that should be excluded during views scanning
    /// </summary>
    public List<string> ExcludedProjectsForScanViews { get; private set; } = null!;

    /// <summary>
    /// Sequence of columns in a gridview
    /// </summary>
    public List<string> ColumnOrder { get; private set; } = null!;

    /// <summary>
    /// Sequence of columns in a Views gridview
    /// </summary>
    public List<string> ColumnOrderViews { get; private set; } = null!;

    /// <summary>
    /// Set to true at the end of Load, including the path where the file was missing and had to be
    /// created.
    /// </summary>
    public bool IsSettingsLoaded { get; private set; }

    /// <summary>
    /// Automatic thumbnails
    /// </summary>
    public bool AutomaticThumbnails { get; private set; }

    /// <summary>
    /// Error handling must be enabled
    /// </summary>
    public bool IsErrorHandle { get; private set; } = true;

    /// <summary>
    /// Duplicate creation message must be displayed
    /// </summary>
    public bool IsDuplicateCreationMessage { get; private set; } = true;

    /// <summary>
    /// Allow 2D type creation
    /// </summary>
    public bool IsInclude2dFamilies { get; private set; } = true;

    /// <summary>
    /// Read from and written under the key IsDetailedView; false until Load or UpdateProperty sets
    /// it.
    /// </summary>
    public bool IsDetailedView { get; private set; }

    /// <summary>
    /// Parameters must be hidden in the main panel
    /// if selected objects do not have their values.
    /// </summary>
    public bool HideEmptyParameters { get; private set; } = true;

    /// <summary>
    /// Editing settings of family instances are available when selected
    /// </summary>
    public bool EnableParameterEditing { get; private set; }

    public bool MinimizeDisplay { get; private set; } = true;

    public static ApplicationSettings Current
    {
        get
        {
            // Fast path that takes no lock once the instance exists.
            if (_instance is not null)
            {
                return _instance;
            }

            lock (SyncRoot)
            {
                // Checked again under the lock so that two threads which both saw null create only
                // one instance.
                _instance ??= new ApplicationSettings();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Only builds the file path; nothing is read until Load is called.
    /// </summary>
    private ApplicationSettings()
        => _filePath = Path.Combine(
            Alreto.Revit.PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataFolderPath(Alreto.Common.RevitAPI.RevitCentral.Data.RevitVersion),
            FileName);

    /// <summary>
    /// Turns a JSON array such as ["Name","Family"] into a list; on malformed text the error is
    /// logged and an empty list is returned instead of throwing.
    /// </summary>
    private List<string> GetListValue(string sourceString)
    {
        List<string> strings = new();
        try
        {
            strings = JsonConvert.DeserializeObject<List<string>>(sourceString, new JsonSerializerSettings { Formatting = Formatting.None })!;
        }
        catch (Exception exc)
        {
            Log.Error(exc, $"Error while deserialize {sourceString}");
        }

        return strings;
    }

    /// <summary>
    /// Serializes the list as compact JSON, so a list of A and B is stored on one line as
    /// ["A","B"]. That keeps it inside a single key=value line that Load can read back. The whole
    /// file is then rewritten.
    /// </summary>
    private async Task SetListValue(string section, string key, List<string> value)
    {
        // A missing section gets a dictionary with case-insensitive keys, like the ones Load
        // creates.
        if (!_sections.TryGetValue(section, out var _))
        {
            _sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        var item = JsonConvert.SerializeObject(value, FormattingJson);

        _sections[section]![key] = item;
        await Save();
    }

    /// <summary>
    /// Stores raw text under the section and key, replacing any earlier value for that key, then
    /// rewrites the whole file.
    /// </summary>
    private async Task SetValue(string section, string key, string value)
    {
        if (!_sections.TryGetValue(section, out var _))
        {
            _sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        _sections[section]![key] = value;
        await Save();
    }

    /// <summary>
    /// Stores the value in the setting of that type, then writes it to the file under the same key
    /// that Load reads: a list as JSON, any other value as its text.
    /// </summary>
    public async Task UpdateProperty(SettingType settingType, object value)
    {
        // Each value must already have the property's type (bool or List<string>), or the cast
        // throws InvalidCastException; a setting with no case here changes no property but is
        // still written to the file.
        switch (settingType)
        {
            case SettingType.IsErrorHandle:
                IsErrorHandle = (bool)value;
                break;
            case SettingType.AutomaticThumbnails:
                AutomaticThumbnails = (bool)value;
                break;
            case SettingType.EnableParameterEditing:
                EnableParameterEditing = (bool)value;
                break;
            case SettingType.MinimizeDisplay:
                MinimizeDisplay = (bool)value;
                break;
            case SettingType.HideEmptyParameters:
                HideEmptyParameters = (bool)value;
                break;
            case SettingType.IsDetailedView:
                IsDetailedView = (bool)value;
                break;
            case SettingType.IsInclude2dFamilies:
                IsInclude2dFamilies = (bool)value;
                break;
            case SettingType.ExcludedProjectsForScanViews:
                ExcludedProjectsForScanViews = (List<string>)value;
                break;
            case SettingType.ColumnOrder:
                ColumnOrder = (List<string>)value;
                break;
            case SettingType.ColumnOrderViews:
                ColumnOrderViews = (List<string>)value;
                break;
            case SettingType.IsDuplicateCreationMessage:
                IsDuplicateCreationMessage = (bool)value;
                break;
        }

        // The key is the enum member name, the same text Load looks up with nameof. Example:
        // MinimizeDisplay with false is stored as MinimizeDisplay=False, which Boolean.Parse reads
        // back.
        if (value is List<string> list)
        {
            await SetListValue(DefaultSection, settingType.ToString(), list);
        }
        else
        {
            await SetValue(DefaultSection, settingType.ToString(), value.ToString());
        }
    }

    /// <summary>
    /// Parses the file line by line into the section dictionary, merging with any sections already
    /// held, then maps the known keys onto properties.
    /// </summary>
    public void Load()
    {
        // On the first load with no file, the sections currently in memory are written out to
        // create the file, and the defaults are kept.
        if (!File.Exists(_filePath) && !IsSettingsLoaded)
        {
            // Save does its work synchronously, so the file exists when this call returns.
            Save();
            IsSettingsLoaded = true;
            return;
        }

        string? currentSection = null;

        foreach (var line in File.ReadLines(_filePath, Encoding.UTF8))
        {
            var trimmed = line.Trim();

            // A header such as [FamilyStudioCore] becomes the section name FamilyStudioCore; lines
            // before the first header are ignored.
            if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
            {
                currentSection = trimmed.Substring(1, trimmed.Length - 2);
            }
            else if (!string.IsNullOrWhiteSpace(currentSection))
            {
                // Splits at the first '=' only, so a value may itself contain '='; lines with no
                // '=' or with an empty key (idx 0) are skipped. Example: 'IsErrorHandle = True'
                // gives key 'IsErrorHandle' and value 'True'.
                var idx = trimmed.IndexOf('=');
                if (idx <= 0)
                {
                    continue;
                }

                var key = trimmed.Substring(0, idx).Trim();
                var value = trimmed.Substring(idx + 1).Trim();

                if (!_sections.TryGetValue(currentSection!, out var sectionDict) || sectionDict is null)
                {
                    sectionDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    _sections[currentSection!] = sectionDict;
                }

                // A key repeated in the same section keeps the last value read.
                sectionDict[key] = value;
            }
        }

        // Makes sure the default section exists so that the lookups below never hit a missing
        // dictionary entry.
        if (!_sections.ContainsKey(DefaultSection))
        {
            _sections.Add(DefaultSection, new Dictionary<string, string>());
        }

        // Boolean.Parse accepts True or False in any letter case and throws FormatException on
        // other text, which stops Load before IsSettingsLoaded is set.
        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.IsInclude2dFamilies)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.IsInclude2dFamilies), out var q))
            {
                IsInclude2dFamilies = Boolean.Parse(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.IsErrorHandle)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.IsErrorHandle), out var err))
            {
                IsErrorHandle = Boolean.Parse(err);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.IsDuplicateCreationMessage)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.IsDuplicateCreationMessage), out var dupliMessage))
            {
                IsDuplicateCreationMessage = Boolean.Parse(dupliMessage);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.MinimizeDisplay)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.MinimizeDisplay), out var q))
            {
                MinimizeDisplay = Boolean.Parse(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.IsDetailedView)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.IsDetailedView), out var q))
            {
                IsDetailedView = Boolean.Parse(q);
            }
        }

        // List settings go through GetListValue, so bad JSON yields an empty list rather than an
        // exception.
        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.ExcludedProjectsForScanViews)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.ExcludedProjectsForScanViews), out var q))
            {
                ExcludedProjectsForScanViews = GetListValue(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.ColumnOrder)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.ColumnOrder), out var q))
            {
                ColumnOrder = GetListValue(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.ColumnOrderViews)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.ColumnOrderViews), out var q))
            {
                ColumnOrderViews = GetListValue(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.HideEmptyParameters)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.HideEmptyParameters), out var q))
            {
                HideEmptyParameters = Boolean.Parse(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.AutomaticThumbnails)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.AutomaticThumbnails), out var q))
            {
                AutomaticThumbnails = Boolean.Parse(q);
            }
        }

        if (_sections[DefaultSection]!.ContainsKey(nameof(SettingType.EnableParameterEditing)))
        {
            if (_sections[DefaultSection]!.TryGetValue(nameof(SettingType.EnableParameterEditing), out var q))
            {
                EnableParameterEditing = Boolean.Parse(q);
            }
        }

        // Reached only when every flag present in the file parsed.
        IsSettingsLoaded = true;
    }

    /// <summary>
    /// Overwrites the file (append is false) with every section and pair in dictionary order, in
    /// the same [section] and key=value layout that Load parses. The work is synchronous, and a
    /// completed task is returned.
    /// </summary>
    private Task Save()
    {
        using StreamWriter sw = new(_filePath, false, Encoding.UTF8);

        foreach (var section in _sections)
        {
            sw.WriteLine("[" + section.Key + "]");
            foreach (var pair in section.Value!)
            {
                sw.WriteLine(pair.Key + "=" + pair.Value);
            }
        }

        sw.Flush();
        sw.Close();
        return Task.CompletedTask;
    }
}
