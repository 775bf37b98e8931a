/*
 * Spins a pump graphic for the OnOff view model: when that model is assigned as DataContext, its
 * Updated event drives a rotation storyboard. With the default render mode, RPM sets how long one
 * turn takes and the sign of Speed sets the direction; in other modes each turn takes a fixed five
 * seconds and only the direction changes. _rotationSpeed and _prevDirection hold what was last
 * applied, so the animation restarts only when that changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Jaltelio.DST.Activities.OnOff.ViewModels;

namespace Jaltelio.DST.Activities.OnOff.Views
{
    public partial class OnOffActivityView : UserControl
    {
        #region Fields

        private double _rotationSpeed = 0;
        private int _prevDirection = 0;

        #endregion

        #region Constructors

        public OnOffActivityView()
        {
            // Subscribed ahead of InitializeComponent, so a DataContext set while the XAML loads
            // is also handled.
            DataContextChanged += HandleDataContextChanged;
            InitializeComponent();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Subscribes only when the new DataContext is an OnOffActivityViewModel; other values are
        /// ignored.
        /// </summary>
        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //
            // If the view model is being assigned.
            //

            if (!(DataContext is OnOffActivityViewModel viewModel))
            {
                return;
            }

            viewModel.Updated += HandleViewModelUpdated;
        }

        private void HandleViewModelUpdated(object sender, EventArgs e)
        {
            // Any exception while updating the animation is swallowed and is not passed back to
            // whoever raised Updated.
            try
            {
                OnOffActivityViewModel viewModel = DataContext as OnOffActivityViewModel;

                if (viewModel == null)
                {
                    return;
                }

                // The default render mode uses the RPM-based animation; every other mode uses the
                // fixed-speed one.
                if (RenderOptions.ProcessRenderMode == RenderMode.Default)
                {
                    UpdatePumpAnimationHW(viewModel);
                }
                else
                {
                    UpdatePumpAnimationSW(viewModel);
                }
            }
            catch { }
        }

        #endregion

        #region Methods

        private void UpdatePumpAnimationHW(OnOffActivityViewModel viewModel)
        {
            // Stop pump rotation if RPM is NaN or zero.
            if (double.IsNaN(viewModel.RPM) || viewModel.RPM.IsAlmostZero(0.0001))
            {
                pumpAnimationStoryboard.Pause();
                // Cleared so that any later nonzero Speed counts as a change and restarts the
                // spin.
                _rotationSpeed = 0;
                return;
            }

            // We restart the rotation animation only if the speed has changed.
            if (viewModel.Speed != _rotationSpeed)
            {
                _rotationSpeed = viewModel.Speed;
                // A turn takes 60/RPM seconds: 60 RPM gives 1 s, while 150 RPM gives 0.4 s, which
                // is lifted to the 0.5 s minimum.
                double revolutionDurationSeconds = viewModel.RPM != 0 ? (60 / viewModel.RPM) : double.MaxValue;
                double rotationDurationSeconds = revolutionDurationSeconds < 0.5 ? 0.5 : revolutionDurationSeconds; // The rotation speed is capped at 120 RPM.
                // Speed of zero or more turns by -360°, counter-clockwise in WPF; a negative speed
                // turns by +360°, clockwise.
                int animationTargetAngle = _rotationSpeed >= 0 ? -360 : 360;

                Storyboard.SetTarget(pumpRotationAnimation, animatedRotateTransform);
                // Begins at the transform's current angle, so a restart carries on from the pump's
                // present position.
                pumpRotationAnimation.From = animatedRotateTransform.Angle;
                pumpRotationAnimation.To = animatedRotateTransform.Angle + animationTargetAngle;
                pumpRotationAnimation.Duration = new Duration(TimeSpan.FromSeconds(rotationDurationSeconds));
                pumpAnimationStoryboard.Begin();
            }
        }

        private void UpdatePumpAnimationSW(OnOffActivityViewModel viewModel)
        {
            // Maps positive speed to -1, negative to 1 and zero to 0; a zero direction animates
            // from 0° to 0° and leaves the pump at rest.
            int direction = viewModel.Speed > 0 ? -1 : viewModel.Speed < 0 ? 1 : 0;

            if (direction == _prevDirection)
            {
                return;
            }

            _prevDirection = direction;
            pumpAnimationStoryboard.Stop();

            int animationTargetAngle = 360 * direction;
            Storyboard.SetTarget(pumpRotationAnimation, animatedRotateTransform);
            pumpRotationAnimation.From = 0;
            pumpRotationAnimation.To = animationTargetAngle;
            pumpRotationAnimation.Duration = new Duration(TimeSpan.FromSeconds(5));
            pumpAnimationStoryboard.Begin();
        }

        #endregion
    }
}
