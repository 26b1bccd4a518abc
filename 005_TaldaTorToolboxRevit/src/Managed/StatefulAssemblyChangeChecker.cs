/*
 * Detects whether an assembly file changed since the last recorded snapshot, where the snapshot is
 * either the last write time or a content hash. UpdateData stores the current value and
 * CheckAssemblyChanged compares a fresh value against it, so a wrapper must call UpdateData after
 * each load for later checks to mean anything.
 */
using System;
using System.IO;

namespace TaldaTor.Toolbox.Revit.Managed
{
    internal abstract class StatefulAssemblyChangeChecker<T> : IAssemblyChangeChecker
    {
        /// <summary>
        /// Starts as default(T), the minimum DateTime or null, so before the first UpdateData an
        /// existing file counts as changed.
        /// </summary>
        private T value;

        protected abstract T GetCurrentValue(string path);

        public bool CheckAssemblyChanged(string path)
        {
            return HasChanges(value, GetCurrentValue(path));
        }

        public void UpdateData(string path)
        {
            value = GetCurrentValue(path);
        }

        protected virtual bool HasChanges(T oldValue, T newValue)
        {
            return !Object.Equals(oldValue, newValue);
        }
    }

    internal class TimedAssemblyChangeChecker : StatefulAssemblyChangeChecker<DateTime>
    {
        protected override DateTime GetCurrentValue(string path)
        {
            if (!File.Exists(path))
            {
                // A missing file fails here instead of File.GetLastWriteTime returning a
                // placeholder time.
                throw new ManagedException($"Assembly [{path}] doesn't exist");
            }

            try
            {
                return File.GetLastWriteTime(path);
            }
            catch (Exception exception)
            {
                throw new ManagedException($"Failed to get [{path}] last modification time", exception);
            }
        }
    }

    internal class HashedAssemblyChangeChecker : StatefulAssemblyChangeChecker<string>
    {
        protected override string GetCurrentValue(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return Hashing.GetMD5(stream);
                }
            }
            catch (Exception exception)
            {
                throw new ManagedException($"Failed to get [{path}] hash", exception);
            }
        }
    }
}
