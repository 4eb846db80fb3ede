/*
 * Keeps a list of families in memory and mirrors it to one JSON file. Each method that changes the
 * list then rewrites the whole file through WriteToJSON. Load reads the file back and accepts
 * either one serialized family per line or a single JSON array. All methods share the in-memory
 * list and the path, so Load or Create must run before lookups can find any data.
 */
using Alreto.Revit.FamilyStudio.Abstract;
using Alreto.Revit.FamilyStudio.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Alreto.Revit.FamilyStudio.Persistence.DB
{
    public class JSONCollection
    {
        private string path;

        public List<IFamily> Families { get; private set; }
        private object fileLock = new object();

        public JSONCollection(string path)
        {
            Families = new List<IFamily>();
            this.path = path;
        }

        public bool Create(List<IFamily> families)
        {
            // The caller's list becomes the stored list itself, so later changes made through
            // either reference affect both.
            Families = families;
            return WriteToJSON();
        }

        public bool Insert(List<IFamily> families)
        {
            try
            {
                // If the write fails, the added families stay in memory even though the file was
                // not updated.
                Families.AddRange(families);
                return WriteToJSON();
            }
            catch
            {
                return false;
            }
        }

        public bool Replace(List<IFamily> families)
        {
            try
            {
                // Families are matched on Name and Version only, and incoming families with no
                // stored match are dropped. For example, stored {A, B} with incoming {A', C} gives
                // {B, A'}.
                var toUpdate = families.Where(f => { return (Families.Any(ff => ff.Name == f.Name && ff.Version == f.Version)); }).ToList();
                var toRemove = Families.Where(f => { return (families.Any(ff => ff.Name == f.Name && ff.Version == f.Version)); }).ToList();

                foreach (var item in toRemove)
                {
                    Families.Remove(item);
                }
                foreach (var item in toUpdate)
                {
                    Families.Add(item);
                }
                return WriteToJSON();
            }
            catch
            {
                return false;
            }
        }

        public bool Remove(List<IFamily> families)
        {
            try
            {
                // Unlike Replace, removal also requires an equal Path.
                var toRemove = Families.Where(f =>
                {
                    return families.Any(ff =>
                                            ff.Name == f.Name &&
                                            ff.Path == f.Path &&
                                            ff.Version == f.Version);
                }).ToList();

                foreach (var item in toRemove)
                {
                    Families.Remove(item);
                }
                return WriteToJSON();
            }
            catch
            {
                return false;
            }
        }

        private bool WriteToJSON()
        {
            // CreateText truncates the file, so every write replaces the whole content. Exceptions
            // raised here reach the caller, and neither Create nor Move catches them.
            using (StreamWriter file = File.CreateText(path))
            {
                ParallelOptions options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount // Number of processors
                };

                // Perform parallel iteration over the collection
                Parallel.ForEach(Families, options, family =>
                {
                    // Families are serialized in parallel, so the line order in the file need not
                    // follow the list order. PreserveReferencesHandling adds $id metadata to each
                    // object.
                    string serializedFamily = JsonConvert.SerializeObject(family, Formatting.None, new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects
                    });
                    // Here, we need to synchronize access to the stream, as writing to the stream is not thread-safe
                    lock (fileLock)
                    {
                        file.WriteLine(serializedFamily);
                    }
                });
            }
            return true;
        }

        public bool Move(string path)
        {
            // The current list is written to the new path, and the file at the old path is left as
            // it was.
            this.path = path;
            return WriteToJSON();
        }

        public bool Load()
        {
            try
            {
                Families = ReadAndDeserializeJson(path);
                return true;
            }
            catch
            {
                // A failed read leaves an empty list rather than a partial one.
                Families = Enumerable.Empty<IFamily>().ToList();
                return false;
            }
        }

        public List<IFamily> ReadAndDeserializeJson(string filePath)
        {
            var familyObjects = new List<IFamily>();

            string jsonString = null;

            // The using covers only the ReadLine below, so the reader is closed before the file is
            // read again.
            using (var reader = new StreamReader(filePath))

                jsonString = reader.ReadLine();
            // The first line decides the format. If that line is a whole object, the file holds
            // one family per line; anything else is read as one JSON array. An empty file yields a
            // null line, so StartsWith throws, and Load turns that into false.
            if (jsonString.StartsWith("{") && jsonString.EndsWith("}"))
            {
                ParallelOptions options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount // Number of processors
                };

                // Perform parallel iteration over the collection

                Parallel.ForEach(File.ReadLines(filePath), options, (line) =>
                {
                    // Deserialize each line into a family object
                    var familyObject = JsonConvert.DeserializeObject<FamilyObject>(line);

                    // Synchronize access to the familyObjects list
                    lock (familyObjects)
                    {
                        // Lines are deserialized in parallel, so the result does not keep the file
                        // order, and the lock guards the shared list.
                        familyObjects.Add(familyObject);
                    }
                });
            }
            else
            {
                var json = File.ReadAllText(filePath);
                // Deserializes to the concrete FamilyObject because Json.NET cannot instantiate
                // the IFamily interface.
                familyObjects = JsonConvert.DeserializeObject<List<FamilyObject>>(json).Cast<IFamily>().ToList();
            }

            return familyObjects;
        }
    }
}
