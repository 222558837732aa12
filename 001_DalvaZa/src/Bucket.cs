/*
 * Stores one bucket's settings: source, destination, folder filters, and a choice between sync and
 * snapshot that the two setters stop from both being true.
 */
using System;

namespace DalvaZa
{
    [Serializable]
    class Bucket
    {
    string saved;
    string source;
    string destination;
    bool sync;
    bool snapshot;
    string excludefolders;
    string foldersubset;
    bool includeRoot;

        public string Saved { get => saved; set => saved = value; }
        public string Source { get => source; set => source = value; }
        public string Destination { get => destination; set => destination = value; }
    
        /// <summary>
        /// Setting this to true clears Snapshot. That setter stores false and returns, because only
        /// a true value makes it touch Sync, so the calls do not loop.
        /// </summary>
        public bool Sync {
            set {
                sync = value;

            if (sync)
                Snapshot = false;
            }
    
        get => sync ; }
 

      public bool Snapshot
        {
            set
            {
                snapshot = value;
                // Setting false leaves Sync unchanged, so both flags can be false at once.
                if (snapshot)
                    Sync = false;
            }

            get => snapshot;
        }
        public string ExcludeFolders { get => excludefolders; set => excludefolders = value; }
        public string FolderSubset { get => foldersubset; set => foldersubset = value; }
        public bool FolderSubsetPlusRootFiles { get => includeRoot; set => includeRoot = value; }
    }
}
