using System;
using System.Reflection;
using Autofac;
using Autofac.Core;

namespace Jaltelio.DST.Ioc
{
    /// <summary>
    /// Carries a setup action through <c>Resolve</c> to the activation of the resolved component;
    /// it supplies no constructor argument.
    /// </summary>
    internal class SetupParameter : Parameter
    {
        //  Constructor
        //
        public SetupParameter(
            Action<object> setup)
        {
            Setup = setup;
        }


        //  Properties
        //
        public Action<object> Setup { get; }


        //  Methods
        //
        public override bool CanSupplyValue(
            ParameterInfo pi,
            IComponentContext context,
            out Func<object> valueProvider)
        {
            // Always declines, so Autofac never uses this parameter for a constructor argument; it
            // only travels with the resolve request so the activation can find Setup.
            valueProvider = null;
            return false;
        }
    }
}
