/*
 * Holds one file queued for posting: its path, target folder and register, file info, year, and a
 * retry counter that starts at zero.
 */
using System.IO;
using DatevDocumentManagement.DtvApiManagement;

namespace DatevDocumentManagement.Classes
{
    public  class PostFile
    {
        public string FullName { get; set; }
        public string Folder { get; set; }
        public DtvApiFolderRegister FolderReg { get; set; }
        public FileInfo Info { get; set; }
        public int TryPostCntr { get; set; }
        public string Year { get; set; }

        public PostFile()
        {
            TryPostCntr = 0;
        }
    }
}
