/*
 * Child window with a control-box caption. The container-invoked Initialize method loads its XAML,
 * and GetChildWindowType reports ChildWindow as its child window type.
 */
namespace Jaltelio.DST.Presentation.Windows
{
    using System;
    using System.Windows;
    using Ioc;
    using DST.Presentation.Controls.CaptionButtons;

    /// <summary>
    /// Interaction logic for ChildWindow.xaml
    /// </summary>
    [Export]
    public partial class ChildWindow : ChildWindowBase
    {
        #region Initialization

        [Initialize]
        private void Initialize()
        {
            InitializeComponent();
        }

        protected override Type GetChildWindowType()
        {
            return typeof(ChildWindow);
        }

        #endregion

        #region Constructors

        public ChildWindow() : base(CaptionType.ControlBox)
        {
        }

        #endregion
    }
}
