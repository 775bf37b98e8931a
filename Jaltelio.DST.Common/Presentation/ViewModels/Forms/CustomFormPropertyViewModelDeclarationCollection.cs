/*
 * Exposes the ICustomFormPropertyViewModelDeclaration instances that the Import attribute puts
 * into the declarations array as one enumerable, exported with a singleton lifestyle.
 */
using System.Linq;
using JaltelioDecl = Jaltelio.DST.Ioc;

using System.Collections.Generic;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    [JaltelioDecl.Export(LifeStyle = JaltelioDecl.ComponentLifeStyle.Singleton)]
    public class CustomFormPropertyViewModelDeclarationCollection : IEnumerable<ICustomFormPropertyViewModelDeclaration>
    {
        #region Fields

        [JaltelioDecl.Import(true)]
        private readonly ICustomFormPropertyViewModelDeclaration[] declarations;

        #endregion
        #region IEnumerable<ICustomFormPropertyViewModelDeclaration> Members

        public IEnumerator<ICustomFormPropertyViewModelDeclaration> GetEnumerator()
        {
            // The array already holds the interface type, so Cast changes nothing and only yields
            // a typed enumerator; the field must be filled before enumeration.
            return this.declarations.Cast<ICustomFormPropertyViewModelDeclaration>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the typed one.
            return this.GetEnumerator();
        }

        #endregion
    }
}
