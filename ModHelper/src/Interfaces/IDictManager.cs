/*
 * Contract for parsing a text block into string key/value pairs.
 */
using System.Collections.Generic;

namespace ModHelper.Interfaces
{
    public interface IDictManager
    {
        Dictionary<string, string> ParseDict(string data);
    }
}
