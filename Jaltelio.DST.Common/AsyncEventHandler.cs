/*
 * Event handler delegates that return a Task, so raisers can await their handlers.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST
{
    public delegate Task AsyncEventHandler(object sender);
    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs args)
        where TEventArgs : System.EventArgs;
}
