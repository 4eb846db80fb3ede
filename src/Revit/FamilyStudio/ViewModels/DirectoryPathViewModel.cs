/*
 * Wraps a DirectoryPath record for binding. The Directory, Location and ItemModeType setters raise
 * change notifications and also write each value through to the wrapped record. Construction
 * copies the record's values into these properties, writing the same values back. It then compares
 * the record's stored file hashes with hashes computed from the folder on disk and sets
 * DatabaseRelevantStatus to UpToDate, OutOfDate or Undefined.
 */
using System;
using System.IO;
using System.Linq;
using Alreto.Revit.FamilyStudio.Helpers;
using Alreto.Revit.FamilyStudio.Models.Enum;
using Alreto.Revit.FamilyStudio.Persistence;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;

namespace Alreto.Revit.FamilyStudio.ViewModels
{
    internal class DirectoryPathViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private int[] _actualFamilyNamesAndDateHashes;
        private DatabaseRelevantStatus _databaseRelevantStatus;
        private bool _isSelected;
        private string _directory;
        private string _location;
        private ItemModeTypeEnum _itemModeType;

        public int[] ActualFamilyNamesAndDateHashes
        {
            get => _actualFamilyNamesAndDateHashes;
            set => SetProperty(ref _actualFamilyNamesAndDateHashes, value);
        }

        public DatabaseRelevantStatus DatabaseRelevantStatus
        {
            get => _databaseRelevantStatus;
            set => SetProperty(ref _databaseRelevantStatus, value);
        }

        public bool IsSelected 
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public string Directory 
        {
            get => _directory;
            set
            {
                SetProperty(ref _directory, value);
                DirectoryPath.Directory = value;
            }
        }
        public string Location 
        {
            get => _location;
            set
            {
                SetProperty(ref _location, value);
                DirectoryPath.Location = value;
            }
        }
        public ItemModeTypeEnum ItemModeType
        {
            get => _itemModeType;
            set
            {
                SetProperty(ref _itemModeType, value);
                DirectoryPath.ItemModeType = value;
            }
        }

        /// <summary>
        /// Must be set before any of the three write-through setters run, which is why the
        /// constructor assigns it first.
        /// </summary>
        public DirectoryPath DirectoryPath { get; set; }

        public DirectoryPathViewModel(DirectoryPath directoryPath, ILogger logger)
        {
            _logger = logger;
            DirectoryPath = directoryPath;
            Location = directoryPath.Location;
            Directory = directoryPath.Directory;
            ItemModeType = directoryPath.ItemModeType;
            RefreshDatabaseRelevantStatus();
        }

        /// <summary>
        /// Can be called again to recheck the folder. A missing directory, or any error while
        /// hashing or comparing, is logged and yields Undefined instead of reaching the caller.
        /// </summary>
        public void RefreshDatabaseRelevantStatus()
        {
            try
            {
                if (!System.IO.Directory.Exists(DirectoryPath.Directory)) throw new Exception($"Directory {DirectoryPath.Directory} does not exist");

                // Hashes stored with the record, compared below with a fresh computation from
                // disk. An empty stored set, a count mismatch or a value present on only one side
                // marks the row OutOfDate. For example, stored {1,2,3} against actual {1,2,4}
                // leaves 4 and 3 as differences. Because Except works on distinct values, order
                // does not matter and repeats count only through the length check.
                int[] availableHash = DirectoryPath.FamilyNamesAndDateHashes;
                var directoryInfo = new DirectoryInfo(DirectoryPath.Directory);
                // A family row hashes its .rfa files and a view row its .rvt files.
                ActualFamilyNamesAndDateHashes = DirectoryUtils.GetRfaDirectoriesHash(directoryInfo, "*" + (DirectoryPath.ItemModeType == ItemModeTypeEnum.Family ? ".rfa" : ".rvt"));

                //ActualFamilyNamesAndDateHashes.Except(availableHash) retrieves the elements that are present in ActualFamilyNamesAndDateHashes but not in availableHash.
                //availableHash.Except(ActualFamilyNamesAndDateHashes) retrieves the elements that are present in availableHash but not in ActualFamilyNamesAndDateHashes.
                //Union combines these two sets into a single result containing the elements that are different between the two arrays.
                if (!availableHash.Any() || availableHash.Length != ActualFamilyNamesAndDateHashes.Length || ActualFamilyNamesAndDateHashes.Except(availableHash).Union(availableHash.Except(ActualFamilyNamesAndDateHashes)).Any())
                    DatabaseRelevantStatus = DatabaseRelevantStatus.OutOfDate;
                else
                    DatabaseRelevantStatus = DatabaseRelevantStatus.UpToDate;
            }
            catch (Exception e)
            {
                // Undefined marks a row whose state could not be checked, which is kept apart from
                // OutOfDate.
                _logger.Error(e,"Error while setting DatabaseRelevantStatus");
                DatabaseRelevantStatus = DatabaseRelevantStatus.Undefined;
            }
        }
    }
}
