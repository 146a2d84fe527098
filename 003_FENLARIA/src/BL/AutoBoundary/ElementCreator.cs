namespace FENLARIA.BL.AutoBoundary
{
    /// <summary>
    /// Defines the origin of an element creation (e.g. user, plugin, or automated system).
    /// </summary>
    public enum ElementCreator
    {
        /// <summary>
        /// No creator specified or unknown origin.
        /// </summary>
        none,

        /// <summary>
        /// Element was created by the user.
        /// </summary>
        USER,

        /// <summary>
        /// Element was created by the application (e.g. automatically or programmatically).
        /// </summary>
        APPLICATION
    }

}
