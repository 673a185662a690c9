namespace IgcReadCore.Enums
{
    /// <summary>
    /// Megadja, hogy a repülés zárt vagy nyílt pályás
    /// </summary>
    public enum ClosedOrOpenTrack
    {
        /// <summary>
        /// Closed is 0, so it is the default value.
        /// </summary>
        Closed,
        Open
    }
}
