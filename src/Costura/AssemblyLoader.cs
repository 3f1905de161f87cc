/*
 * Resolves assemblies the runtime fails to find by loading them from resources embedded in this
 * assembly. Attach registers ResolveAssembly on the current AppDomain's AssemblyResolve event
 * once. The static constructor fills assemblyNames and symbolNames, which map lower-case names,
 * culture-prefixed for satellites, to resource names. A request is answered first from
 * already-loaded assemblies and then from the embedded resources, which are inflated with Deflate
 * when the resource name ends in .compressed. Names that yield no embedded assembly are recorded
 * in nullCache, so later requests for them return null at once.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;

   static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache only. The name maps are filled once in the static constructor and are
        /// only read afterwards.
        /// </summary>
        static readonly object nullCacheLock = new object();
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
        /// <summary>
        /// Zero until Attach runs. Interlocked.Exchange sets it to 1, so the handler is added once
        /// even when calls happen at the same time.
        /// </summary>
        static int isAttached;

        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            
            return culture.Name;
        }

        /// <summary>
        /// Matches by simple name and culture name, both case-insensitive, and ignores version and
        /// public key. The first match in load order wins.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination) 
        {
            // Copies in 81920-byte chunks until Read returns 0.
            const int size = 81920;

            var buffer = new byte[size];

            int read;

            while((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }
        
        static Stream LoadStream(string fullname)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            // A .compressed resource is inflated into a MemoryStream and rewound, giving the
            // caller a seekable stream with a known Length. The resource and deflate streams are
            // disposed here.
            if (fullname.EndsWith(".compressed"))
            {
                using (var compressedStream = thisAssembly.GetManifestResourceStream(fullname))
                using (var decompressor = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();

                    CopyTo(decompressor, memoryStream);
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            
            stream.Read(buffer, 0, buffer.Length);
            
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Keys are lower-case simple names. A satellite request is prefixed with its culture
            // name as given; for example, culture de-DE and name Foo give "de-DE.foo".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = String.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;

            using (var assemblyStream = LoadStream(assemblyNames, assemblyName))
            {
                if (assemblyStream == null) 
                {
                    return null;
                }

                assemblyData = ReadStream(assemblyStream);
            }

            // When a symbols resource exists under the same key, it is loaded together with the
            // assembly image.
            using (var symbolsStream = LoadStream(symbolNames, assemblyName))
            {
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);

                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // Locked because AssemblyResolve can be raised on several threads.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);

            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // A retargetable reference with no embedded copy is passed to Assembly.Load by
                // name.
                if (name.Flags == AssemblyNameFlags.Retargetable)
                {
                    // This is required to thunk .NET Standard
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }
        

        static AssemblyLoader()
        {
            
// Each key is the lower-case name that ReadFromEmbeddedResources looks up. Only some entries also
// have a symbols resource.
assemblyNames.Add("inifileparser", "costura.inifileparser.dll.compressed");
assemblyNames.Add("microsoft.windowsapicodepack", "costura.microsoft.windowsapicodepack.dll.compressed");
symbolNames.Add("microsoft.windowsapicodepack", "costura.microsoft.windowsapicodepack.pdb.compressed");
assemblyNames.Add("microsoft.windowsapicodepack.shell", "costura.microsoft.windowsapicodepack.shell.dll.compressed");
symbolNames.Add("microsoft.windowsapicodepack.shell", "costura.microsoft.windowsapicodepack.shell.pdb.compressed");
assemblyNames.Add("mono.options", "costura.mono.options.dll.compressed");
assemblyNames.Add("presentationframework", "costura.presentationframework.dll.compressed");
            
        }

        public static void Attach()
        {
            

            // Second and later calls return without adding the handler again.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            
        }
    }
}
