/*
 * Describes an activity by id, title string id, help text and icon, and gives the parameter and
 * view model types it uses as Type objects.
 */
using System;

namespace Jaltelio.DST.Framework {
    public interface IActivityDefinition {
        string Id { get; }
        string TitleStringId { get; }
        string HelpContent { get; }
        string HelpContext { get; }
        Uri IconImageUri { get; }
        Type ParametersType { get; }
        Type ViewModelType { get; }
    }
}
