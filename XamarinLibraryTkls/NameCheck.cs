namespace XamarinLibraryTkls
{
    /// <summary>
    /// One choice of a pick list: the text shown to the user and the value (tag) the sensor or the
    /// settings store.
    /// </summary>
    public class NameCheck
    {
        public string Name { get; }

        public int Tag { get; }

        public NameCheck(string name, int tag)
        {
            Name = name;
            Tag = tag;
        }
    }
}
