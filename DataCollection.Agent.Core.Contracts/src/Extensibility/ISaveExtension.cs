using System.Collections.Generic;
using System.Data;

namespace DataCollection.Agent.Core.Extensibility.Contracts
{
    /// <summary>
    /// A plug-in that saves report data; exported through MEF under its extension name and loaded
    /// from the Extensions folder by SaveExtensions.
    /// </summary>
    public interface ISaveExtension
    {
        /// <summary>
        /// The names of the parameters that Save reads.
        /// </summary>
        List<string> GetParameters();

        string GetLastError();

        bool Save(DataTable data, List<KeyValuePair<string, string>> parameters);
    }
}
