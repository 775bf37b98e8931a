namespace Jaltelio.DST.Framework.Activities
{
    using System;

    using Jaltelio.DST.Resources;

    /// <summary>
    /// Generic helper type to make defining activities easier
    /// </summary>
    /// <typeparam name="TActivityViewModel"></typeparam>
    /// <typeparam name="TParameters"></typeparam>
    public abstract class ActivityDefinitionBase<TActivityViewModel, TParameters> : IActivityDefinition
    {
        /// <summary>
        /// Get the application unique Id for this
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Get the default Uri to the image for this
        /// </summary>
        public virtual Uri IconImageUri => ResourceUris.DefaultActivityImage;

        /// <summary>
        /// Get the string id for this
        /// </summary>
        public abstract string TitleStringId { get; }

        /// <summary>
        /// Get the help context for this
        /// </summary>
        public abstract string HelpContext { get; }

        /// <summary>
        /// Get the help content for this
        /// </summary>
        public abstract string HelpContent { get; }

        /// <summary>
        /// Get the type of parameter for this
        /// </summary>
        public virtual Type ParametersType => typeof(TParameters);

        /// <summary>
        /// get the view model type for this
        /// </summary>
        public virtual Type ViewModelType => typeof(TActivityViewModel);
    }
}
