using System;
using Telneria.Interfaces;

namespace Telneria.Models.Exceptions
{
    /// <summary>
    /// A step asked a process for a move the process does not allow, e.g. going back from its
    /// first page.
    /// </summary>
    public class UnauthorizedProcessStepException : Exception
    {
        public IProcess Process { get; }

        public UnauthorizedProcessStepException(IProcess process)
            : base($"Step not allowed in {process.GetType().Name}")
        {
            Process = process;
        }
    }
}
