using System;
using System.Linq;

namespace DatevDocumentManagement.Classes
{
    
    public class DtvApiFile
    {
        public string creation_date { get; set; }
        public string last_modification_date { get; set; }
        public long size { get; set; }
        public byte[] file_hash { get; set; }
        public byte[] data { get; set; }

        /// <summary>
        /// Constructor for DtvApiFile
        /// </summary>
        /// <param name="fileHash">Sha256 Hash of File</param>
        /// <param name="dataArray">Binary filedata as Base64</param>
        /// <param name="creationDate">DateTime in ISO 8601 date format (e.g. 2020-05-15T22:30:00.0000000+02:00)</param>
        /// <param name="lastModDate">DateTime in ISO 8601 date format (e.g. 2020-05-15T22:30:00.0000000+02:00)</param>
        /// <param name="size">Size of the file in Bytes</param>
        public DtvApiFile(byte[] fileHash, byte[] dataArray, string creationDate = null, string lastModDate = null, long size = 0)
        {
            // A missing date becomes today's local midnight in round-trip format, e.g.
            // 2020-05-15T00:00:00.0000000+02:00, not the current time.
            creation_date = creationDate ?? DateTime.Today.ToLocalTime().ToString("o");
            last_modification_date = lastModDate ?? DateTime.Today.ToLocalTime().ToString("o");
            // Size is taken as given and stays 0 unless passed.
            this.size = size;
            // ToArray copies both arrays, so later changes by the caller do not reach this object;
            // a null hash or data array throws ArgumentNullException.
            file_hash = fileHash.ToArray();
            data = dataArray.ToArray();
        }

    }
}
