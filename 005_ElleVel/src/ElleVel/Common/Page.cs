namespace ElleVel.Common
{
    /// <summary>A page of the document shown in a viewer.</summary>
    public class Page
    {
        public int PageNumber { get; set; }
        public string FileDirectory { get; set; }
    }
}
