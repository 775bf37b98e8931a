using Jaltelio.DST.Presentation.Controls.CaptionButtons;

namespace Jaltelio.DST.Presentation.Windows
{
    /// <summary>
    /// A window opened by another window (child windows and dialogs).
    /// </summary>
    public abstract class ChildWindowBase : WindowBase
    {
        #region Constructors

        /// <summary>
        /// Always a child: kept out of the taskbar and centred on its owner.
        /// </summary>
        protected ChildWindowBase(CaptionType captionType)
            : base(captionType, true)
        {
        }

        #endregion
    }
}
