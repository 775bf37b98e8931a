/*
 * Base for the validators named by a descriptor. Validate runs on each value write, and a null
 * result means no findings.
 */
using System.Collections.Generic;

namespace Jaltelio.DST.Forms
{
    public abstract class FormPropertyValidatorBase<TContext> :
        FormPropertyBehavior<TContext>,
        IFormPropertyValidator
    {
        public abstract IEnumerable<FormPropertyValidation> Validate();
    }
}
