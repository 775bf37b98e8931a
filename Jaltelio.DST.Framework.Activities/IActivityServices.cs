namespace Jaltelio.DST.Framework.Activities
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Declares a service that manages activities
    /// </summary>
    public interface IActivityServices
    {
        /// <summary>
        /// Initializes this
        /// </summary>
        /// <returns></returns>
        Task InitializeAsync();

        /// <summary>
        /// Gets an activity definiton by id
        /// </summary>
        /// <param name="activityDefinitionId"></param>
        /// <returns></returns>
        IActivityDefinition GetActivityDefinition(string activityDefinitionId);

        /// <summary>
        /// Gets all activity definitions
        /// </summary>
        /// <returns></returns>
        IEnumerable<IActivityDefinition> GetActivityDefinitions();
    }
}
