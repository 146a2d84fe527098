namespace FENLARIA
{
    /// <summary>
    /// Keys of texts whose names are obfuscated; each key is its own name (nothing decoded), so the
    /// text table must hold the key for a text to show.
    /// </summary>
    public static class ResourceStrings
    {
        public const string _40548 = nameof(_40548);
    }
}
