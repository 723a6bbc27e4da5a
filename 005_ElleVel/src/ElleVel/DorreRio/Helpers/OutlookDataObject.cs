using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace ElleVel.DorreRio.Helpers
{
    /// <summary>
    /// The data object of a drop from Outlook: the dropped files' names come in a
    /// FILEGROUPDESCRIPTOR, their contents one per file (lindex) in the "FileContents" format.
    /// </summary>
    internal class OutlookDataObject
    {
        private const int FileDescriptorHeader = 72; // bytes of FILEDESCRIPTOR before cFileName[260]
        private const int MaxPath = 260;

        private readonly IDataObject data;

        internal OutlookDataObject(IDataObject data)
        {
            this.data = data;
        }

        /// <summary>
        /// "FileGroupDescriptor": the files' names (string[]); "FileContents": their contents
        /// (MemoryStream[], in the same order); any other format as the data object gives it.
        /// </summary>
        internal object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptor": return GetFileNames();
                case "FileContents": return GetFileContents(GetFileNames().Length);
                default: return data.GetData(format);
            }
        }

        /// <summary>Names from FILEGROUPDESCRIPTORW (Unicode) where offered, else from the ANSI one.</summary>
        private string[] GetFileNames()
        {
            bool unicode = data.GetDataPresent("FileGroupDescriptorW");
            var stream = (MemoryStream)data.GetData(unicode ? "FileGroupDescriptorW" : "FileGroupDescriptor");
            byte[] bytes = stream.ToArray();
            int charSize = unicode ? 2 : 1;
            int stride = FileDescriptorHeader + MaxPath * charSize;
            var names = new string[BitConverter.ToInt32(bytes, 0)];
            for (int i = 0; i < names.Length; i++)
            {
                int offset = 4 + i * stride + FileDescriptorHeader;
                string name = (unicode ? Encoding.Unicode : Encoding.Default).GetString(bytes, offset, MaxPath * charSize);
                names[i] = name.Substring(0, name.IndexOf('\0') < 0 ? name.Length : name.IndexOf('\0'));
            }
            return names;
        }

        /// <summary>Asks the data object for each file's contents by its index, as a stream, a storage (a mail item) or a global memory block.</summary>
        private MemoryStream[] GetFileContents(int count)
        {
            var comData = (ComTypes.IDataObject)data;
            var contents = new MemoryStream[count];
            for (int i = 0; i < count; i++)
            {
                var format = new ComTypes.FORMATETC
                {
                    cfFormat = (short)DataFormats.GetDataFormat("FileContents").Id,
                    dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                    lindex = i,
                    ptd = IntPtr.Zero,
                    tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_ISTORAGE | ComTypes.TYMED.TYMED_HGLOBAL
                };
                comData.GetData(ref format, out ComTypes.STGMEDIUM medium);
                try
                {
                    contents[i] = new MemoryStream(medium.tymed == ComTypes.TYMED.TYMED_ISTREAM ? ReadStream(medium.unionmember)
                        : medium.tymed == ComTypes.TYMED.TYMED_ISTORAGE ? ReadStorage(medium.unionmember)
                        : ReadGlobal(medium.unionmember));
                }
                finally
                {
                    ReleaseStgMedium(ref medium);
                }
            }
            return contents;
        }

        private static byte[] ReadStream(IntPtr pointer)
        {
            var stream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(pointer);
            try
            {
                stream.Stat(out ComTypes.STATSTG stat, 1); // STATFLAG_NONAME
                var bytes = new byte[stat.cbSize];
                stream.Read(bytes, bytes.Length, IntPtr.Zero);
                return bytes;
            }
            finally
            {
                Marshal.ReleaseComObject(stream);
            }
        }

        /// <summary>Copies the storage into a new compound file in memory and reads that file's bytes (a whole .msg).</summary>
        private static byte[] ReadStorage(IntPtr pointer)
        {
            var storage = (IStorage)Marshal.GetObjectForIUnknown(pointer);
            ILockBytes lockBytes = CreateILockBytesOnHGlobal(IntPtr.Zero, true);
            IStorage copy = StgCreateDocfileOnILockBytes(lockBytes, StgmCreate | StgmReadWrite | StgmShareExclusive, 0);
            try
            {
                storage.CopyTo(0, IntPtr.Zero, IntPtr.Zero, copy);
                copy.Commit(0); // STGC_DEFAULT
                lockBytes.Stat(out ComTypes.STATSTG stat, 1); // STATFLAG_NONAME
                var bytes = new byte[stat.cbSize];
                lockBytes.ReadAt(0, bytes, bytes.Length, out _);
                return bytes;
            }
            finally
            {
                Marshal.ReleaseComObject(copy);
                Marshal.ReleaseComObject(lockBytes);
                Marshal.ReleaseComObject(storage);
            }
        }

        private static byte[] ReadGlobal(IntPtr global)
        {
            IntPtr pointer = GlobalLock(global);
            try
            {
                var bytes = new byte[(int)GlobalSize(global)];
                Marshal.Copy(pointer, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                GlobalUnlock(global);
            }
        }

        private const int StgmReadWrite = 0x2, StgmShareExclusive = 0x10, StgmCreate = 0x1000;

        /// <summary>IStorage up to Commit, in its vtable order.</summary>
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string name, int mode, int reserved1, int reserved2, out ComTypes.IStream stream);
            void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr reserved1, int mode, int reserved2, out ComTypes.IStream stream);
            void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string name, int mode, int reserved1, int reserved2, out IStorage storage);
            void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string name, IStorage priority, int mode, IntPtr exclude, int reserved, out IStorage storage);
            void CopyTo(int excludeCount, IntPtr excludeIids, IntPtr excludeNames, IStorage destination);
            void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string name, IStorage destination, [MarshalAs(UnmanagedType.LPWStr)] string newName, int flags);
            void Commit(int commitFlags);
        }

        /// <summary>ILockBytes up to Stat, in its vtable order.</summary>
        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long offset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int count, out int read);
            void WriteAt(long offset, IntPtr buffer, int count, out int written);
            void Flush();
            void SetSize(long size);
            void LockRegion(long offset, long count, int lockType);
            void UnlockRegion(long offset, long count, int lockType);
            void Stat(out ComTypes.STATSTG stat, int statFlag);
        }

        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern ILockBytes CreateILockBytesOnHGlobal(IntPtr hGlobal, bool deleteOnRelease);

        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern IStorage StgCreateDocfileOnILockBytes(ILockBytes lockBytes, int mode, int reserved);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM medium);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);
    }
}
