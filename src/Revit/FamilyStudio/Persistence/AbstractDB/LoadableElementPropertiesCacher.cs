/*
 * Keeps a per-document cache of family properties (thumbnail path, custom thumbnail path and tags)
 * keyed by element name, stored as one indented JSON file in the document's project folder. The
 * constructor and every DocumentChanged event point filePath at the current document and reload
 * the dictionary through Read. The Create methods return a stored value when one is usable and the
 * replace or update flag is false; otherwise they call the supplied loader, record the result
 * under objLock and rewrite the whole file through Serialize. The Get methods only look in the
 * dictionary and return null or an empty list when nothing is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Alreto.Common.RevitAPI;
using Alreto.Common.RevitExtender;
using Newtonsoft.Json;
using Serilog;

namespace Alreto.Revit.FamilyStudio.Persistence.AbstractDB
{
    internal class LoadableElementPropertiesCacher : ILoadableElementPropertiesCacher
    {
        /// <summary>
        /// Element name to its cached properties; Read replaces the whole instance, so no caller
        /// should hold on to it.
        /// </summary>
        Dictionary<string, FamilyProperties> elementPropertiesDictionary;
        /// <summary>
        /// Static, so one lock is shared by every instance of the cacher.
        /// </summary>
        static public object objLock = new object();
        string filePath;


        /// <summary>
        /// filePath has to be set before Read, since Read loads from it.
        /// </summary>
        public LoadableElementPropertiesCacher()
        {
            filePath = GetFilePath();
            elementPropertiesDictionary = new Dictionary<string, FamilyProperties>();
            Read();
            RevitCentral.Data.DocumentChanged += Data_DocumentChanged;
        }

        /// <summary>
        /// Clears the dictionary, recomputes filePath from the new document's title and reloads, so
        /// entries of one document never carry over to another.
        /// </summary>
        private void Data_DocumentChanged(object sender, EventArgs e)
        {
            elementPropertiesDictionary.Clear();
            filePath = GetFilePath();
            Read();
        }

        private string GetFilePath()
        {
            // For a document titled Tower this gives Tower.JSON inside that document's project
            // folder.
            return Path.Combine(PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataProjectPath(RevitCentral.Data.RevitVersion, RevitCentral.Data.Doc.Title), $"{RevitCentral.Data.Doc.Title}.JSON");
        }

        void Serialize()
        {
            // Under objLock, so no update changes the dictionary while it is written out and no
            // two calls write the file at once.
            lock (objLock)
            {
                // PreserveReferencesHandling.Objects writes $id metadata on each object, so an
                // object reached twice is written once and then referenced.
                var json = JsonConvert.SerializeObject(elementPropertiesDictionary, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Serialize, PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                // File.CreateText overwrites any existing content, so the file always holds the
                // full dictionary.
                using (var sw = File.CreateText(filePath))
                {
                    sw.Write(json);
                    sw.Close();
                }
            }
        }

        void AddThumbnail(string elementName, string path)
        {
            // The dictionary update and Serialize are locked; reads elsewhere run outside
            // objLock.
            lock (objLock)
            {
                // An existing entry keeps its custom thumbnail path and tags; only ThumbnailPath
                // changes.
                if (elementPropertiesDictionary.ContainsKey(elementName))
                {
                    elementPropertiesDictionary[elementName].ThumbnailPath = path;
                    return;
                }
                elementPropertiesDictionary.Add(elementName, new FamilyProperties { ThumbnailPath = path });
            }
        }

        /// <summary>
        /// Every exception is swallowed, leaving the dictionary empty after the constructor or the
        /// Clear in Data_DocumentChanged.
        /// </summary>
        public void Read()
        {
            try
            {
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    // An empty file, as created in the else branch, deserializes to null and falls
                    // back to an empty dictionary.
                    elementPropertiesDictionary = JsonConvert.DeserializeObject<Dictionary<string, FamilyProperties>>(json) ?? new Dictionary<string, FamilyProperties>();
                }
                else
                {
                    elementPropertiesDictionary = new Dictionary<string, FamilyProperties>();
                    // Creates an empty file so the next Read finds one.
                    using (var sw = File.CreateText(filePath))
                    {
                        sw.Close();
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// A later Serialize recreates the file through File.CreateText.
        /// </summary>
        public void Delete()
        {
            elementPropertiesDictionary.Clear();
            File.Delete(filePath);
        }

        /// <summary>
        /// The stored path is used only when updateValue is false, the entry has a non-empty
        /// ThumbnailPath and that file is still on disk; in every other case the loader runs.
        /// </summary>
        public async Task<GenericDoableOperationResult<Image>> CreateThumbnail(string elementName,
            Func<string, Task<GenericDoableOperationResult<Image>>>
            loadThumbnailFunc, bool updateValue = false)
        {
            if (!updateValue && elementPropertiesDictionary.TryGetValue(elementName, out var result) && !string.IsNullOrEmpty(result.ThumbnailPath) && File.Exists(result.ThumbnailPath))
            {
                try
                {
                    // Image.FromFile keeps the file locked until disposed, so the pixels are
                    // copied into a new Bitmap and the loaded one is disposed, freeing the file to
                    // be overwritten later.
                    using (var img = (Bitmap)Image.FromFile(result.ThumbnailPath))
                        return new GenericDoableOperationResult<Image> { OperationSucceeded = true, Return = new Bitmap(img) };
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                    // A file that exists but cannot be read returns failure without falling back
                    // to the loader.
                    return new GenericDoableOperationResult<Image> { OperationSucceeded = false };
                }
            }

            return await LoadAndAddImage(elementName, loadThumbnailFunc);
        }

        async Task<GenericDoableOperationResult<Image>> LoadAndAddImage(string elementName, Func<string, Task<GenericDoableOperationResult<Image>>> loadThumbnailFunc)
        {
            // The loader is given the target path: the element's name plus .jpg, in the same
            // folder as the JSON file.
            var imagePath = Path.Combine(Directory.GetParent(filePath).FullName, $"{elementName}.jpg");
            var res = await loadThumbnailFunc(imagePath);
            if (!res.OperationSucceeded)
                return new GenericDoableOperationResult<Image> { OperationSucceeded = false };

            // The loader's Image is returned to the caller as is; only its path is cached.
            var bitmap = (Bitmap)res.Return;

            try
            {
                // A failure here is only logged; Serialize still runs and the bitmap is still
                // returned as success.
                AddThumbnail(elementName, imagePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error on LoadableElementPropertiesCacher");
            }
            Serialize();
            return new GenericDoableOperationResult<Image> { OperationSucceeded = true, Return = bitmap };
        }

        /// <summary>
        /// Unlike CreateThumbnail this does not check File.Exists first; a missing or unreadable
        /// file ends in the catch and returns null.
        /// </summary>
        public Image GetThumbnail(string elementName)
        {
            if (elementPropertiesDictionary.TryGetValue(elementName, out var result) && !string.IsNullOrEmpty(result.ThumbnailPath))
            {
                try
                {
                    using (var img = (Bitmap)Image.FromFile(result.ThumbnailPath))
                        return new Bitmap(img);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
            }
            return null;
        }

        public GenericDoableOperationResult<Image> CreateCustomThumbnail(string elementName, Func<GenericDoableOperationResult<string>> loadCustomThumbnailFunc, bool replace = false)
        {
            // Same cache rule as CreateThumbnail: a stored path is reused only while its file
            // exists, unless replace forces a reload.
            if (!replace && elementPropertiesDictionary.TryGetValue(elementName, out var result) && !string.IsNullOrEmpty(result.CustomThumbnailPath) && File.Exists(result.CustomThumbnailPath))
            {
                try
                {
                    // Same copy-then-dispose step as in CreateThumbnail, so the cached file is not
                    // held open.
                    var img = (Bitmap)Image.FromFile(result.CustomThumbnailPath);
                    Bitmap src = new Bitmap(img);
                    img.Dispose();
                    return new GenericDoableOperationResult<Image> { OperationSucceeded = true, Return = src };
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                    return new GenericDoableOperationResult<Image> { OperationSucceeded = false };
                }
            }

            // The loader returns the path of the source image, not the image.
            var imageRes = loadCustomThumbnailFunc();
            if (imageRes.OperationSucceeded)
            {
                var path = imageRes.Return;
                try
                {
                    // The chosen image is copied into the project folder under the element's name
                    // and its own file name, so images of one name chosen for two families keep
                    // their own copies.
                    var copyPath = Path.Combine(PluginsInfo.PluginsInfo.GetAlretoFamilyAppDataProjectPath(RevitCentral.Data.RevitVersion, RevitCentral.Data.Doc.Title), $"{elementName} - {Path.GetFileName(path)}");

                    // Overwrite is true, so choosing the same file again for the same element
                    // replaces the earlier copy.
                    File.Copy(path, copyPath, true);

                    // The returned bitmap is read from the source path, while the dictionary
                    // records the copy.
                    var img = (Bitmap)Image.FromFile(path);
                    Bitmap src = new Bitmap(img);
                    img.Dispose();

                    lock (objLock)
                    {
                        if (elementPropertiesDictionary.ContainsKey(elementName))
                        {
                            elementPropertiesDictionary[elementName].CustomThumbnailPath = copyPath;
                        }
                        else
                        {
                            elementPropertiesDictionary.Add(elementName, new FamilyProperties { CustomThumbnailPath = copyPath });
                        }
                    }
                    Serialize();
                    return new GenericDoableOperationResult<Image> { OperationSucceeded = true, Return = src };
                }
                catch (Exception ex)
                {
                    // If the copy or the load fails, the dictionary is unchanged, the current
                    // dictionary is still written out and failure is returned.
                    Log.Error(ex, "Handled error on LoadableElementPropertiesCacher");
                    Serialize();
                    return new GenericDoableOperationResult<Image> { OperationSucceeded = false };
                }
            }
            // Reached when the loader reports failure; nothing is stored.
            return new GenericDoableOperationResult<Image> { OperationSucceeded = false };
        }

        /// <summary>
        /// Returns null when no custom thumbnail is stored or its file cannot be loaded.
        /// </summary>
        public Image GetCustomThumbnail(string elementName)
        {
            if (elementPropertiesDictionary.TryGetValue(elementName, out var result) && !string.IsNullOrEmpty(result.CustomThumbnailPath))
            {
                try
                {
                    using (var img = (Bitmap)Image.FromFile(result.CustomThumbnailPath))
                        return new Bitmap(img);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
            }
            return null;
        }

        public GenericDoableOperationResult<List<string>> CreateTags(string elementName, Func<GenericDoableOperationResult<List<string>>> loadTagsFunc, bool replace = false)
        {
            // An empty list counts as stored; only null Tags lead to the loader.
            if (!replace && elementPropertiesDictionary.TryGetValue(elementName, out var result) && result.Tags != null)
            {
                try
                {
                    // The stored list itself is returned, so changes made by the caller show up in
                    // the cache.
                    return new GenericDoableOperationResult<List<string>> { OperationSucceeded = true, Return = result.Tags };
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                    return new GenericDoableOperationResult<List<string>> { OperationSucceeded = false };
                }
            }

            // The loader's Return is stored and reported as success; a null Return leaves Tags
            // null, so the next call without replace runs the loader again.
            var tagsRes = loadTagsFunc();
            lock (objLock)
            {
                if (elementPropertiesDictionary.ContainsKey(elementName))
                {
                    elementPropertiesDictionary[elementName].Tags = tagsRes.Return;
                }
                else
                {
                    elementPropertiesDictionary.Add(elementName, new FamilyProperties { Tags = tagsRes.Return });
                }
            }
            Serialize();
            return new GenericDoableOperationResult<List<string>> { OperationSucceeded = true, Return = tagsRes.Return };
        }

        /// <summary>
        /// Returns the cached list itself, or a new empty list when the element has no tags.
        /// </summary>
        public List<string> GetTags(string elementName)
        {
            if (elementPropertiesDictionary.TryGetValue(elementName, out var result) && result.Tags != null)
            {
                return result.Tags;
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns the stored copy path without checking that the file still exists; null when none
        /// is stored.
        /// </summary>
        public string GetCustomThumbnailPath(string elementName)
        {
            if (elementPropertiesDictionary.TryGetValue(elementName, out var result) && !string.IsNullOrEmpty(result.CustomThumbnailPath))
            {
                try
                {
                    return result.CustomThumbnailPath;
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
            }
            return null;
        }
    }
}
