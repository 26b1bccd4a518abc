/*
 * Keeps size-limited copies of assembly files in one folder under the system temp path and
 * remembers which original each copy came from. The constructor empties that folder of leftover
 * files, CreateRuntimeCopy adds a uniquely named copy and records it, and GetOriginalPath maps a
 * copy back to its source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TaldaTor.Toolbox.Revit.Managed
{
    internal sealed class AssemblyRuntimeManager
    {
        private const string RUNTIME_DIR_NAME = "TaldaTor_Managed_Runtime";

        private DirectoryInfo runtimeDirectory;

        private long maxRuntimeSize;

        public long MaxRuntimeSize
        {
            private get
            {
                return maxRuntimeSize;
            }
            set
            {
                // The limit can only grow: assigning a smaller value keeps the current one, and
                // since the field starts at 0 a negative constructor argument leaves the limit at
                // 0.
                maxRuntimeSize = Math.Max(maxRuntimeSize, value);
            }
        }

        private Dictionary<string, string> assemblyRegistry = new Dictionary<string, string>();

        public AssemblyRuntimeManager(long maxRuntimeSize)
        {
            runtimeDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), RUNTIME_DIR_NAME));
            MaxRuntimeSize = maxRuntimeSize;

            if (runtimeDirectory.Exists)
            {
                foreach (FileInfo it in runtimeDirectory.GetFiles())
                {
                    // Files that can't be deleted are skipped; they stay in the folder and still
                    // count toward the size limit.
                    try
                    {
                        it.Delete();
                    }
                    catch { }
                }
            }
        }

        public string CreateRuntimeCopy(string path)
        {
            if (!runtimeDirectory.Exists)
            {
                try
                {
                    runtimeDirectory.Create();
                }
                catch (Exception exception)
                {
                    throw new ManagedException($"Failed to create runtime path [{runtimeDirectory.FullName}]", exception);
                }
            }

            FileInfo target = new FileInfo(path);
            if (!target.Exists)
            {
                throw new ManagedException($"Assembly [{path}] doesn't exist");
            }

            // Sums the existing files plus the new file, so the check is on the size after
            // copying: with a 10 MB limit, 8 MB present and a 3 MB file, 11 MB exceeds the limit
            // and nothing is copied.
            long currentSize = runtimeDirectory.GetFiles().Select(it => it.Length)
                .Aggregate(new FileInfo(path).Length, (total, current) => total + current);

            if (currentSize > MaxRuntimeSize)
            {
                throw new ManagedException("Runtime assembly directory exceeded it's size limit, please restart Revit");
            }

            string basePath = Path.Combine(runtimeDirectory.FullName,
                $"{StringUtils.RemoveSuffix(Path.GetFileName(path), ".dll")}-{DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond}");

            // Tries name-millis-0.dll, name-millis-1.dll and so on until a name is free, so two
            // copies made within one millisecond don't collide.
            int suffix = 0;
            string targetPath;
            do
            {
                targetPath = $"{basePath}-{suffix++}.dll";
            }
            while (File.Exists(targetPath));

            try
            {
                target.CopyTo(targetPath);
            }
            catch (Exception exception)
            {
                throw new ManagedException($"Failed to create a runtime assembly copy [{path}] -> [{targetPath}]", exception);
            }

            assemblyRegistry[targetPath] = path;
            return targetPath;
        }

        public string GetOriginalPath(string runtimePath)
        {
            return assemblyRegistry.TryGetValue(runtimePath, out string original) ? original : runtimePath;
        }
    }
}
