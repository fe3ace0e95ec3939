namespace JalbeRa.Structures
{
    /// <summary>
    /// An ASCII code that table text can hold and the code that stands for it in a backup file.
    /// </summary>
    public class ReplaceMapSymbol
    {
        public string OriginalSymbol { get; set; }
        public string MappSymbol { get; set; }
    }
}
