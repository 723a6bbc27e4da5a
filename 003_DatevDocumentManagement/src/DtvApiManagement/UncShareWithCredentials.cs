using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DatevDocumentManagement.DtvApiManagement
{
    /// <summary>
    /// Connects a UNC folder with the given user and password for as long as the object lives;
    /// Dispose ends the connection.
    /// </summary>
    public class UncShareWithCredentials : IDisposable
    {
        private const int RESOURCETYPE_DISK = 1;

        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2")]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        internal string UncPath { get; set; }
        private bool disposed;

        public UncShareWithCredentials(string uncPath, string user, string password)
        {
            UncPath = uncPath;
            var netResource = new NetResource { ResourceType = RESOURCETYPE_DISK, RemoteName = uncPath };
            var result = WNetAddConnection2(netResource, password, user, 0);
            if (result != 0)
            {
                throw new Win32Exception(result, "Die Verbindung zu " + uncPath + " konnte nicht hergestellt werden.");
            }
        }

        public void Dispose()
        {
            if (disposed) { return; }
            WNetCancelConnection2(UncPath, 0, true);
            disposed = true;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public int Scope;
            public int ResourceType;
            public int DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}
