namespace Jaltelio.DST.Presentation.Controls.CaptionButtons
{
    /// <summary>
    /// The caption buttons a window shows.
    /// </summary>
    public enum CaptionType
    {
        /// <summary>Minimize, maximize and close; the window can be resized.</summary>
        ControlBox,

        /// <summary>Close only; the window keeps its size.</summary>
        CloseOnly
    }
}
