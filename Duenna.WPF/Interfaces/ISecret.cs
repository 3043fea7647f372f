/*
 * Exposes the MapBoxKey key as a list of bytes.
 */
using System.Collections.Generic;

namespace Duenna.WPF.Interfaces
{
    internal interface ISecret
    {
        IList<byte> MapBoxKey { get; }
    }
}
