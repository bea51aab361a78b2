/*
 * Base class that gives validation components a required, non-null log, which subclasses use
 * through the protected Log property.
 */
using System;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    abstract class ValidationTask
    {
        protected ILog Log { get; private set; }

        protected ValidationTask(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            Log = log;
        }
    }
}
