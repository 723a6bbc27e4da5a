namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is an embedded interop type that declares only the members this program calls. Calls go
    /// through IDispatch, so each DispId must match the id Outlook assigns to that member.
    /// </summary>
    [ComImport, Guid("0006303C-0000-0000-C000-000000000046"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Item")]
    public interface Attachments : IEnumerable
    {
        /// <summary>
        /// Source receives a file path here. The three optional arguments get Type.Missing so
        /// Outlook applies its defaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x65)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Position, [Optional, In, MarshalAs(UnmanagedType.Struct)] object DisplayName);
    }

    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Item")]
    public interface Recipients : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient Add([In, MarshalAs(UnmanagedType.BStr)] string Name);
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _MailItem
    {
        /// <summary>
        /// Getters and setters repeat the property's own DispId, because dispatch resolves each
        /// accessor by that id.
        /// </summary>
        [DispId(0xf815)]
        Microsoft.Office.Interop.Outlook.Attachments Attachments
        {
            [DispId(0xf815), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0x37)]
        string Subject
        {
            [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x37), MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf0a6)]
        void Display([Optional, In, MarshalAs(UnmanagedType.Struct)] object Modal);

        [DispId(0xf404)]
        string HTMLBody
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf404)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0xf814)]
        Microsoft.Office.Interop.Outlook.Recipients Recipients
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf814)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf075)]
        void Send();
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10a)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
    }

    /// <summary>
    /// CoClass lets new Application() activate ApplicationClass and return it as this interface.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass)), TypeIdentifier]
    public interface Application : _Application
    {
    }

    /// <summary>
    /// Only the class GUID matters here, since the runtime activates the COM server registered
    /// under it.
    /// </summary>
    [ComImport, Guid("0006F03A-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface MailItem : _MailItem
    {
    }

    /// <summary>
    /// Only the member that is used is declared. Its value 0 is what CreateItem receives to create
    /// a mail item.
    /// </summary>
    [TypeIdentifier("00062FFF-0000-0000-C000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        olMailItem = 0
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Attachment
    {
    }

    [ComImport, Guid("00063045-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Recipient
    {
    }
}
