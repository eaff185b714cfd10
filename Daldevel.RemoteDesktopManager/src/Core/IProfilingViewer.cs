using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A window that shows the profiler's timings.
    /// </summary>
    public interface IProfilingViewer
    {
        void Show(IEnumerable<string> lines);
    }
}
