/*
 * Base of the domain models: each has a string Id and, through IDisposable, must be disposed when
 * no longer used.
 */
using System;

namespace Jaltelio.DST.Framework
{
    public interface IModel : IDisposable
    {
        string Id { get; }
    }
}
