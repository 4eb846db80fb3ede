/*
 * Checks whether a list of Revit elements has any members and, when it has none, tells the user
 * through a message box before returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Alreto.Revit.FamilyStudio.Views.Controls;
using MaterialDesignThemes.Wpf;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Services.Family;

public abstract class FamilyOperationHandler
{
    public static bool IsInstanceExist(List<Element> elements)
    {
        try
        {
            // A null list makes Any throw; the catch logs the exception and the method still falls
            // through to return false.
            if (elements.Any())
            {
                return true;
            }

            // The call's result is not awaited, so false is returned without waiting for the user
            // to close the box.
            MessageBoxDisplay.ShowAsync("Not a single instance of this family was found in the project.",
                "Instance of family is not exists", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK,
                MessageBoxOptions.DefaultDesktopOnly, MessageBoxType.Information,
                AlretoMessageBoxOptions.OkCancel);
        }
        catch (Exception e)
        {
            Log.Error(e, "Not a single instance of this family was found in the project.");
        }

        return false;
    }
}
