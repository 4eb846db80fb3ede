/*
 * Extension helpers for families in the active document that RevitCentral.Data.Doc resolves.
 * GetVersion reads a family file's format from its basic file info without opening it.
 * GetThumbnail runs in Revit's context and opens the family for editing. If the family has no file
 * on disk, it saves a temporary copy. It then reads the preview image from the file's OLE storage
 * and can show the Revit warnings raised meanwhile in a message box. The two element lookups
 * return placed instances whose family name parameter equals the family's name, across the
 * document or in the active view.
 */
using Autodesk.Revit.DB;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender.Discards;
using RevitOLEFormat.OLEStorage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Alreto.Common.RevitExtender.Alreto.Common.RevitAPI.Extensions
{
    static internal class XFamily
    {
        public static string GetVersion(string familyPath)
        {
            return BasicFileInfo.Extract(familyPath).Format;
        }

        /// <summary>
        /// Symbols are resolved through the active document rather than the family's own, so the
        /// family must belong to it; an id that is not a FamilySymbol adds a null entry.
        /// </summary>
        public static List<FamilySymbol> GetFamilySymbols(this Family family)
        {
            var symbolIds = family.GetFamilySymbolIds();
            List<FamilySymbol> result = [];
            foreach (var symbolId in symbolIds)
            {
                var el = RevitCentral.Data.Doc.GetElement(symbolId);
                result.Add(el as FamilySymbol);
            }

            return result;
        }

       
        /// <summary>
        /// folderPath receives the temporary copy and filePath is handed to the image extraction.
        /// Failures come back inside the result instead of being thrown.
        /// </summary>
        public static Task<GenericDoableOperationResult<Image>> GetThumbnail(this Family family, string folderPath, bool isHandleErrors, string filePath = null)
        {
            return RevitContextUtilities.DoInRevitContextAsync(delegate
            {
                Document editFamily = null;
                try
                {
                    if (isHandleErrors)
                    {
                        // The collector is cleared before it is subscribed, so only warnings from
                        // this run are reported.
                        RevitWarningCollector.Instance.ClearCollector();

                        RevitCentral.Data.App.FailuresProcessing +=
                            RevitWarningCollector.Instance.FailuresProcessing;

                        RevitWarningCollector.Instance.ProcessedElementName = family.Name;

                    }

                   


                    // Opens a separate family document; its path is empty when the family was
                    // loaded without a file behind it. It is closed in finally on every way out.
                    editFamily = RevitCentral.Data.Doc.EditFamily(family);

                    var path = editFamily.PathName;

                    Image thumbnailImage = null;

                    var isCreated = false;

                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        // The folder and the title are joined with one backslash, for example
                        // folder F and title T give F\T.
                        path = folderPath + $"\\{editFamily.Title}";

                        editFamily.SaveAs(path,
                        new SaveAsOptions { OverwriteExistingFile = true, Compact = true });

                        // Closing here makes IsValidObject false, so finally does not close this
                        // document a second time.
                        editFamily.Close();

                        isCreated = true;
                    }

                    OLEStorageFile oleFile = new OLEStorageFile(path);

                    if (!oleFile.IsInit)
                    {
                        // In this case the task yields null rather than a result object, so
                        // callers must check for it.
                        return null;
                    }

                    thumbnailImage = oleFile.ThumbnailImage.GetThumbnailImage(filePath);

                    if (isCreated)
                    {
                        // Only a copy made here is deleted; a family's own file is left in place.
                        File.Delete(path);
                    }



                    return new GenericDoableOperationResult<Image>
                    {
                        Return = thumbnailImage,
                        OperationSucceeded = true
                    };


                }
                catch (Exception ex)
                {
                    // Any exception becomes a failed result with the exception wrapped in an
                    // AggregateException.
                    GenericDoableOperationResult<Image> res = new GenericDoableOperationResult<Image>();
                    res.Exception = new AggregateException([ex]);
                    res.OperationSucceeded = false;

                    return res;
                }
                finally
                {
                    // The handler is removed before warnings are read, so nothing further is
                    // collected while the message is built.
                    if (isHandleErrors)
                    {
                        RevitCentral.Data.App.FailuresProcessing -=
                            RevitWarningCollector.Instance.FailuresProcessing;

                        if (RevitWarningCollector.Instance.GetAllWarnings().Any())
                        {
                            RevitCentral.Data.App.FailuresProcessing -=
                                RevitWarningCollector.Instance.FailuresProcessing;

                            if (RevitWarningCollector.Instance.GetAllWarnings().Any())
                            {
                                // Each warning contributes a header line, the element name, the
                                // message and a blank line.
                                var messages = from warning in RevitWarningCollector.Instance.GetAllWarnings()
                                               select "Revit warning occured in: " + Environment.NewLine
                                                      + warning.ElementName + ":" + Environment.NewLine
                                                      + warning.Message + Environment.NewLine + Environment.NewLine;

                                // Aggregate without a seed needs at least one element, which the
                                // Any check above guarantees.
                                var resultMessage = messages.Aggregate((a, b) => a + b);

                                // The box is shown from a pool thread, so the Revit context does
                                // not wait for the user to press OK.
                                Task.Run(() => MessageBox.Show(resultMessage,
                                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk));

                                RevitWarningCollector.Instance.ClearCollector();
                            }
                        }
                    }

                    // The family document is closed unless it was closed after its temporary save.
                    if (editFamily is not null && editFamily.IsValidObject)
                    {
                        editFamily.Close(false);
                    }
                }


            });
        }

        /// <summary>
        /// Instances are matched by family name alone, so instances of every type of the family are
        /// returned; element types are excluded.
        /// </summary>
        public static GenericDoableOperationResult<List<Element>> GetElementsInProject(this Family family)
        {
            return RevitContextUtilities.DoFunction(() =>
            {
                var collector = new FilteredElementCollector(RevitCentral.Data.Doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_FAMILY_PARAM, family.Name);

                return new GenericDoableOperationResult<List<Element>>
                {
                    OperationSucceeded = true,
                    Return = collector.ToList()
                };
            });


        }

        public static GenericDoableOperationResult<List<Element>> GetElementsInCurrentView(this Family family)
        {
            return RevitContextUtilities.DoFunction(() =>
            {
                // Without an active graphical view the result fails and carries no list.
                if (RevitCentral.Data.UiDoc.Application?.ActiveUIDocument?.ActiveGraphicalView is null)
                {
                    return new GenericDoableOperationResult<List<Element>>
                    {
                        OperationSucceeded = false
                    };
                }

                var collector = new FilteredElementCollector(RevitCentral.Data.Doc, RevitCentral.Data.UiApp.ActiveUIDocument.ActiveView.Id)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .WhereParameterAsStringEquals(BuiltInParameter.ELEM_FAMILY_PARAM, family.Name);

                return new GenericDoableOperationResult<List<Element>>
                {
                    OperationSucceeded = true,
                    Return = collector.ToList()
                };
            });
        }
    }
}
