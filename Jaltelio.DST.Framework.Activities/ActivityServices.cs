namespace Jaltelio.DST.Framework.Activities
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Jaltelio.DST.Ioc;
    using Jaltelio.DST.Logging;

    /// <summary>
    /// Default implementation of <see cref="IActivityServices"/>
    /// </summary>
    [Export(typeof(IActivityServices), LifeStyle = ComponentLifeStyle.Singleton)]
    public class ActivityServices : IActivityServices, ILoggable
    {
        [Import(true)]
        private readonly IActivityDefinition[] activityDefinitions;

        /// <summary>
        /// Initializes this
        /// </summary>
        /// <returns></returns>
        public async Task InitializeAsync()
        {
        }

        /// <summary>
        /// Gets an activity definiton by id
        /// </summary>
        /// <param name="activityDefinitionId"></param>
        /// <returns></returns>
        public IActivityDefinition GetActivityDefinition(string activityDefinitionId)
        {
            // Returns null when no definition has the id. When ids repeat, the first one in import
            // order wins.
            return activityDefinitions.FirstOrDefault(d => d.Id == activityDefinitionId);
        }

        /// <summary>
        /// Gets all activity definitions
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IActivityDefinition> GetActivityDefinitions()
        {
            // Returns the imported array itself, in import order.
            return activityDefinitions;
        }
    }
}
