/*
 * Extension methods for Revit elements: zooming an open view to an element, renaming, deleting,
 * duplicating types, and reading and writing extensible-storage arrays. Rename, Delete and type
 * duplication queue a closure on the shared request handler's FunctionPipe and raise the external
 * event so Revit runs it in API context. They return a Task that the closure completes. Storage
 * methods go through RevitContextUtilities and find an element's schema by a name derived from the
 * element's name. When none matches, they create one with a fresh GUID.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Alreto.Common.RevitAPI.Extensions.OperationsResults;
using Alreto.Common.RevitExtender;
using Alreto.Common.Utilities.Extensions;
using static Alreto.Common.RevitAPI.RevitCentral;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Alreto.Common.RevitAPI.Extensions
{
    internal static class XElement
    {
        /// <summary>
        /// Appended to every schema name, and also put in front when the name would start with a
        /// digit.
        /// </summary>
        public const string schemaPrefix = "AxiSchema";
        /// <summary>
        /// Set as the vendor id of every schema this class creates.
        /// </summary>
        public const string schemaVendorName = "&#Axi_Vend";
        public static void ZoomTo(this Element element, ElementId ownerView, Element portingView)
        {
            // Nothing happens unless both arguments are set and the owner view is currently open
            // in the UI.
            if (portingView is null || ownerView == null)
                return;
            var uIView = RevitCentral.Data.UiApp.ActiveUIDocument.GetOpenUIViews().FirstOrDefault(uiv => uiv.ViewId == ownerView);

            if (uIView is null)
            {
                return;
            }

            BoundingBoxXYZ boundingBoxXYZ = portingView.get_BoundingBox(RevitCentral.Data.Doc.GetElement(ownerView) as Autodesk.Revit.DB.View);

            // An element with nothing visible in the view has no box to zoom to.
            if (boundingBoxXYZ is null)
            {
                return;
            }

            uIView.ZoomAndCenterRectangle(boundingBoxXYZ.Max, boundingBoxXYZ.Min);
        }

        public static Task<bool> Rename(this Element elem, string name)
        {
            // RunContinuationsAsynchronously keeps code awaiting this task from resuming inside
            // SetResult, which is called while the queued action is still running.
            TaskCompletionSource<bool> tcr = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // Runs only when the external event is handled. Any failure, including one from Start
            // or Commit, faults the returned task.
            void action()
            {
                try
                {
                    using (Transaction trans = new(RevitCentral.Data.Doc, $"Rename Element from {elem.Name} to {name}"))
                    {
                        trans.Start();
                        elem.Name = name;
                        trans.Commit();
                    }

                    tcr.SetResult(true);
                }
                catch (Exception e)
                {
                    tcr.SetException(e);
                }
            }

            // Queuing comes before raising the event, so the action is already in the pipe when
            // the handler runs.
            Data.RequestHandler.FunctionPipe.Add(action);
            RevitCentral.Data.ExternalEvent.Raise();

            return tcr.Task;
        }

        /// <summary>
        /// Unlike the overload for many elements, a failure here faults the task instead of being
        /// reported in the result.
        /// </summary>
        public static Task<ElementsDeletionResult> Delete(this Element elem)
        {
            TaskCompletionSource<ElementsDeletionResult> tcr = new(TaskCreationOptions.RunContinuationsAsynchronously);
            void action()
            {
                ElementsDeletionResult result = new()
                {
                    AffectedElements = [],
                    AllDeleted = true,
                    ResistingElements = []
                };
                List<ElementId> deleted = null;
                try
                {
                    using (Transaction trans = new(RevitCentral.Data.Doc, $"Delete {elem.Name}"))
                    {
                        trans.Start();
                        ElementId elementId = elem.Id;
                        // Doc.Delete returns every id it removed, dependents included, and that
                        // list is stored under the requested id.
                        deleted = RevitCentral.Data.Doc.Delete(elementId).ToList();
                        result.AffectedElements.Add(elementId, deleted);
                        result.AllDeleted &= elementId is not null;

                        trans.Commit();
                    }

                    tcr.SetResult(result);
                }
                catch (Exception e)
                {
                    tcr.SetException(e);
                }
            }

            Data.RequestHandler.FunctionPipe.Add(action);
            RevitCentral.Data.ExternalEvent.Raise();

            return tcr.Task;
        }

        /// <summary>
        /// Per-element failures are caught and recorded in ResistingElements and Exceptions without
        /// stopping the others, and the transaction still commits what succeeded. For every failure
        /// caught here, the task completes with a result rather than a fault.
        /// </summary>
        public static Task<ElementsDeletionResult> Delete(this IEnumerable<Element> elems)
        {
            TaskCompletionSource<ElementsDeletionResult> tcr = new(TaskCreationOptions.RunContinuationsAsynchronously);
            void action()
            {
                ElementsDeletionResult result = new()
                {
                    AffectedElements = [],
                    AllDeleted = true,
                    ResistingElements = []
                };
                List<Exception> exceptions = [];
                try
                {
                    List<ElementId> deleted = null;
                    StringBuilder nameBuilder = new();
                    // elems is enumerated twice, once for this description and once for deletion,
                    // so a lazily built sequence is evaluated again.
                    nameBuilder.Append($"Deleting ");
                    foreach (var elem in elems)
                    {
                        nameBuilder.Append(elem.Name + ' ');
                    }

                    using (Transaction trans = new(RevitCentral.Data.Doc, nameBuilder.ToString()))
                    {
                        trans.Start();
                        foreach (var elem in elems)
                        {
                            ElementId elementId = elem.Id;
                            try
                            {
                                // Skips ids no longer in the document, such as an element already
                                // removed as a dependent of an earlier deletion or a repeat of one
                                // deleted earlier in this loop.
                                if (!CheckIfExists(elementId))
                                {
                                    continue;
                                }

                                deleted = RevitCentral.Data.Doc.Delete(elementId).ToList();
                                result.AffectedElements.Add(elementId, deleted);
                                result.AllDeleted &= elementId is not null;
                            }
                            catch (Exception failure)
                            {
                                result.AllDeleted = false;
                                exceptions.Add(failure);
                                result.ResistingElements.Add(elementId);
                            }
                        }

                        trans.Commit();
                    }

                }
                catch (Exception failure)
                {
                    // Reached when building the name or the transaction itself fails, for example
                    // on Start or Commit; per-element failures are handled inside the loop.
                    result.AllDeleted = false;
                    exceptions.Add(failure);
                }
                finally
                {
                    // Exceptions is always set, as an empty AggregateException when nothing
                    // failed.
                    result.Exceptions = new AggregateException(exceptions.ToArray());
                }

                tcr.SetResult(result);
            }

            Data.RequestHandler.FunctionPipe.Add(action);
            RevitCentral.Data.ExternalEvent.Raise();

            return tcr.Task;
        }

        /// <summary>
        /// Any exception from GetElement counts as the element not existing.
        /// </summary>
        static bool CheckIfExists(ElementId elementId)
        {
            try
            {
                return RevitCentral.Data.Doc.GetElement(elementId) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The schema name comes from the element name, so elements whose names reduce to the same
        /// digits and letters share one schema, and a rename changes which schema is found. A
        /// schema name must begin with a letter, so one that would begin with a digit is led by the
        /// prefix as well.
        /// </summary>
        public static string GetSchemaName(this Element element)
        {
            var schemaName = XString.ExtractDigitsAndLetters(element.Name) + schemaPrefix;
            // When the extracted text begins with a digit, the prefix ends up at both ends of the
            // name.
            return char.IsDigit(schemaName[0]) ? schemaPrefix + schemaName : schemaName;
        }

        /// <summary>
        /// Matches the schemas from Schema.ListSchemas by name only and takes the first; vendor and
        /// GUID are not compared. Returns null when no schema has the derived name.
        /// </summary>
        public static Schema? GetAlretoSchema(this Element element)
        {

            var schemas = Schema.ListSchemas();

            if (schemas is null)
            {
                return null;
            }

            return schemas.FirstOrDefault(s => s.SchemaName == element.GetSchemaName());
        }

        /// <summary>
        /// An existing schema is reused unchanged, so a field is only built when nothing has yet
        /// been stored under the derived name, and a key missing from that schema is not added
        /// later. The field's element type is T, and the whole list is stored in a new entity set
        /// on the element.
        /// </summary>
        public static Task<GenericDoableOperationResult> AddSchemaArrayField<T>(this Element element, string key, IList<T> value, string documentation = null)
        {
            return RevitContextUtilities.DoInRevitContextWithTransactionAsync(() =>
            {
                var doc = element.Document;

                var schema = element.GetAlretoSchema();

                if (schema is null)
                {
                    SchemaBuilder schemaBuilder = element.CreateSchemaBuilder();

                    FieldBuilder fieldBuilder = schemaBuilder.AddArrayField(key, typeof(T));
                    // Whitespace-only documentation is treated like null and left off.
                    if (documentation != null && !string.IsNullOrWhiteSpace(documentation))
                    {
                        fieldBuilder.SetDocumentation(documentation);
                    }

                    schema = schemaBuilder.Finish();
                }

                Entity entity = new(schema);

                entity.Set(schema.GetField(key), value);

                element.SetEntity(entity);

                return new GenericDoableOperationResult
                {
                    OperationSucceeded = true
                };
            }, Data.Doc, $"Add Extensible Storage_{element.Name}");
        }

        /// <summary>
        /// Reads without a transaction. T is the type of the whole stored value, so a field written
        /// by AddSchemaArrayField&lt;int&gt; is read with an IList&lt;int&gt; type argument.
        /// Returns a failed result with Return at its default when no schema has the derived name.
        /// </summary>
        public static Task<GenericDoableOperationResult<T>> GetSchemaArrayValue<T>(this Element element, string fieldKey)
        {
            return RevitContextUtilities.DoInRevitContextAsync(() =>
            {
                var schema = element.GetAlretoSchema();

                if (schema is null)
                {
                    return new GenericDoableOperationResult<T>
                    {
                        OperationSucceeded = false
                    };
                }

                T retVal = element.GetEntity(schema).Get<T>(schema.GetField(fieldKey));

                return new GenericDoableOperationResult<T>
                {
                    OperationSucceeded = true,
                    Return = retVal
                };
            });


        }

        /// <summary>
        /// Each call uses a new GUID, so schemas made under the same name differ in id, while
        /// GetAlretoSchema finds them by name. Read and write access are public.
        /// </summary>
        static SchemaBuilder CreateSchemaBuilder(this Element element)
        {
            SchemaBuilder schemaBuilder = new(Guid.NewGuid());

            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId(schemaVendorName);
            schemaBuilder.SetSchemaName(element.GetSchemaName());

            return schemaBuilder;
        }

        /// <summary>
        /// Each type is copied under its own name plus _Copy inside one transaction queued for the
        /// external event. A null copy or an exception puts the original in FailedOriginalItems,
        /// and the loop moves on to the next type. Caught exceptions end up in the result's
        /// AggregateException, and the task completes with a result.
        /// </summary>
        public static Task<DuplicationResult<ElementType>> Duplicate(this IEnumerable<ElementType> elementTypes)
        {
            TaskCompletionSource<DuplicationResult<ElementType>> t = new(TaskCreationOptions.RunContinuationsAsynchronously);

            void action()
            {
                DuplicationResult<ElementType> duplicationResult = new()
                {
                    DuplicatedItems = [],
                    Exception = new AggregateException(),
                    FailedOriginalItems = [],
                    PassedTuple = []
                };

                List<Exception> exceptions = [];
                bool committed = false;
                try
                {
                    using (Transaction trans = new(Data.Doc, $"Duplicate Groups {elementTypes.Count()}"))
                    {
                        trans.Start();

                        foreach (var elementType in elementTypes)
                        {
                            try
                            {
                                var copy = elementType.Duplicate(elementType.Name + "_Copy");

                                if (copy != null)
                                {
                                    duplicationResult.DuplicatedItems.Add(copy);
                                    duplicationResult.PassedTuple.Add((elementType, copy));
                                }
                                else
                                {
                                    duplicationResult.FailedOriginalItems.Add(elementType);
                                }
                            }
                            catch (Exception ex)
                            {
                                duplicationResult.FailedOriginalItems.Add(elementType);
                                exceptions.Add(ex);
                            }

                        }

                        // committed stays false if Commit reports another status or an exception
                        // skips it.
                        committed = trans.Commit() == TransactionStatus.Committed;
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
                duplicationResult.Exception = new AggregateException(exceptions);
                // AllDuplicated compares counts, which enumerates elementTypes again; copies that
                // were rolled back with the transaction do not count.
                duplicationResult.AllDuplicated = committed && duplicationResult.DuplicatedItems.Count == elementTypes.Count();
                t.SetResult(duplicationResult);
            }
            Data.RequestHandler.FunctionPipe.Add(action);
            RevitCentral.Data.ExternalEvent.Raise();
            return t.Task;
        }
    }
}
