/*
 * Builds a copy of a configuration that holds only the View-mode folders and shared libraries,
 * filtered into new lists so the source lists stay unchanged. On any exception the error is logged
 * and the unfiltered source configuration is returned instead.
 */
using System;
using System.Linq;

namespace Alreto.Revit.FamilyStudio.Persistence;

public static class ConfigurationExtension
{
    public static Configuration GetViewConfiguration(this Configuration configuration)
    {
        try
        {
            return new Configuration
            {
                DirectoryPaths = configuration.DirectoryPaths
                                              .Where(dp => dp.ItemModeType == Models.Enum.ItemModeTypeEnum.View).ToList(),
                SharedDatabasePaths = configuration.SharedDatabasePaths
                                                   .Where(paths => paths.Type
                                                                        == Models.Enum.ItemModeTypeEnum.View).ToList()
            };
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error on new Configuration for views.");
            return configuration;
        }
    }
}
