namespace JalbeRa.Structures
{
    /// <summary>
    /// One active line of Workspaces.lst.
    /// </summary>
    public class WorkSpaces
    {
        public int Index { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string State { get; set; }
    }
}
