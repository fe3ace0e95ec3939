namespace JalbeRa.Structures
{
    /// <summary>
    /// The workspaces and libraries folders read from Broker.ini.
    /// </summary>
    public class WorkspaceEnvironment
    {
        public string WorkspaceFolder { get; set; }
        public string LibrariesFolder { get; set; }
    }
}
