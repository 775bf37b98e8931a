/*
 * Chooses between an element's formatted value and its raw integer value.
 */
namespace Jaltelio.DST.Activities.Display.ViewModels;


public enum DisplayElementMode
{
    Default,
    Raw
}
