/*
 * Declares named integer codes; members up to ShowMetaInfos are numbered implicitly from 0, and
 * later ones carry explicit values.
 */
namespace ElleVel.DorreRio
{
    public enum Parameter
    {
        OpenEmpty,
        OpenFile,
        Merge,
        Split,
        OpenDirectory,
        NextFile,
        PreviousFile,
        RefreshList,
        ShowMetaInfos,
        /// <summary>
        /// ShowMetaInfos is implicitly 8, so 9 and 10 stay unassigned. Inserting a member above
        /// this line renumbers only the implicit ones.
        /// </summary>
        CheckFile = 11,
        UnCheckFile = 12,
        MandantRestart = 27,
        ScanButtonClicked = 77,
        ReadMappedMem = 81,
        OpenArchive = 88,
        WindowLoaded = 98,
        WindowClosed = 99,
        WindowClosedWithChanges = 100,
        AreUStillAlive = 199,
        StillAlive = 200
    }
}
