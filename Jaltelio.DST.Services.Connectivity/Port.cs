/*
 * Holds a port name given at construction.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    internal class Port
    {
        public Port(string name)
        {
            this.Name = name;
        }

        private string Name { get; }
    }
}
