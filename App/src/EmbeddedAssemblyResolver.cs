/*
 * Resolves assembly load failures by returning an assembly already loaded in the AppDomain or by
 * loading one from this assembly's manifest resources, where resources ending in ".dll" are stored
 * Deflate-compressed. RegisterAssemblyResolver hooks OnAssemblyResolve to AssemblyResolve once.
 * That handler checks a negative cache first, then the loaded assemblies, then the embedded maps.
 * Names it cannot resolve are cached so that later requests return null at once. All state is
 * static and shared by every resolve call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal static class EmbeddedAssemblyResolver
{
   /// <summary>
   /// Guards failedNames, because AssemblyResolve can be raised on several threads at once.
   /// </summary>
   private static readonly object failedNamesLock = new object();
   /// <summary>
   /// Negative cache keyed by the full requested name; a present key makes OnAssemblyResolve return
   /// null without searching again.
   /// </summary>
   private static readonly Dictionary<string, bool> failedNames = new Dictionary<string, bool>();

   /// <summary>
   /// Maps a lookup key to a manifest resource name; the key is built in resolveEmbeddedAssemblies
   /// from the requested simple name.
   /// </summary>
   private static readonly Dictionary<string, string> embeddedResources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
   {
        { "BELRETROUtility.dll", "EmbeddedAssembly.utility.dll.dll" },
        { "DataModels.dll", "EmbeddedAssembly.datamodels.dll.dll" },
        { "Newtonsoft.Json.dll", "EmbeddedAssembly.newtonsoft.json.dll.dll" },
        { "System.Buffers.dll", "EmbeddedAssembly.system.buffers.dll.dll" },
        { "System.Interactive.Async.dll", "EmbeddedAssembly.system.interactive.async.dll.dll" },
        { "System.Interactive.dll", "EmbeddedAssembly.system.interactive.dll.dll" },
        { "System.Linq.Async.dll", "EmbeddedAssembly.system.linq.async.dll.dll" },
        { "System.Net.Http.Formatting.dll", "EmbeddedAssembly.system.net.http.formatting.dll.dll" },
        { "System.Numerics.Vectors.dll", "EmbeddedAssembly.system.numerics.vectors.dll.dll" },
        { "System.Reactive.dll", "EmbeddedAssembly.system.reactive.dll.dll" },
        { "System.Runtime.CompilerServices.Unsafe.dll", "EmbeddedAssembly.system.runtime.compilerservices.unsafe.dll.dll" },
        { "System.Runtime.dll", "EmbeddedAssembly.system.runtime.dll.dll" },
        { "System.Runtime.InteropServices.RuntimeInformation.dll", "EmbeddedAssembly.system.runtime.interopservices.runtimeinformation.dll.dll" },
        { "System.Runtime.Serialization.Primitives.dll", "EmbeddedAssembly.system.runtime.serialization.primitives.dll.dll" },
        { "System.Text.Encodings.Web.dll", "EmbeddedAssembly.system.text.encodings.web.dll.dll" },
        { "System.Text.Json.dll", "EmbeddedAssembly.system.text.json.dll.dll" },
        { "System.Threading.dll", "EmbeddedAssembly.system.threading.dll.dll" },
        { "System.Threading.Tasks.Extensions.dll", "EmbeddedAssembly.system.threading.tasks.extensions.dll.dll" },
        { "WinSCP.dll", "EmbeddedAssembly.winscp.dll.dll" }
   };

   /// <summary>
   /// Looked up with the same key as embeddedResources; when an entry exists, its bytes are passed
   /// to Assembly.Load as symbols.
   /// </summary>
   private static readonly Dictionary<string, string> embeddedSymbols = new Dictionary<string, string>();

   /// <summary>
   /// A null culture and a neutral culture both give an empty string, so the two compare as equal.
   /// </summary>
   private static string CultureInfoName(System.Globalization.CultureInfo culture)
   {
      return culture == null ? string.Empty : culture.Name;
   }

   /// <summary>
   /// Matches on simple name and culture only, both ignoring case, so any version satisfies a
   /// request; the first match in GetAssemblies order wins.
   /// </summary>
   private static Assembly getLoadedAssembly(AssemblyName targetName)
   {
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
         AssemblyName currentName = assembly.GetName();

         if (string.Equals(currentName.Name, targetName.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureInfoName(currentName.CultureInfo), CultureInfoName(targetName.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
         {
            return assembly;
         }
      }

      return null;
   }

   private static void CopyStreamData(Stream inputStream, Stream outputStream)
   {
      // 81920-byte chunks; the loop ends only when Read returns 0, so partial reads are copied as
      // they arrive.
      byte[] buffer = new byte[81920];
      int bytesRead;

      while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
      {
         outputStream.Write(buffer, 0, bytesRead);
      }
   }

   private static Stream GetEmbeddedResourceStream(string resourceName)
   {
      Assembly currentAssembly = Assembly.GetExecutingAssembly();

      // Disposing the compressed and Deflate streams leaves the MemoryStream open; it is rewound
      // to 0 and the caller owns it.
      if (resourceName.EndsWith(".dll"))
      {
         using (Stream compressedStream = currentAssembly.GetManifestResourceStream(resourceName))
         using (System.IO.Compression.DeflateStream decompressStream = new System.IO.Compression.DeflateStream(compressedStream, System.IO.Compression.CompressionMode.Decompress))
         {
            MemoryStream decompressedMemoryStream = new MemoryStream();
            CopyStreamData(decompressStream, decompressedMemoryStream);
            decompressedMemoryStream.Position = 0;

            return decompressedMemoryStream;
         }
      }

      // Resources without the ".dll" suffix are returned raw; null comes back if the resource is
      // missing.
      return currentAssembly.GetManifestResourceStream(resourceName);
   }

   private static Stream getMappedResourceStream(Dictionary<string, string> resourceNames, string name)
   {
      if (resourceNames.TryGetValue(name, out string resourceName))
      {
         return GetEmbeddedResourceStream(resourceName);
      }

      return null;
   }

   private static byte[] ReadStreamToEnd(Stream targetStream)
   {
      byte[] resourceBytes = new byte[targetStream.Length];
      targetStream.Read(resourceBytes, 0, resourceBytes.Length);
      return resourceBytes;
   }

   private static Assembly resolveEmbeddedAssemblies(Dictionary<string, string> resourceNames, Dictionary<string, string> symbolNames, AssemblyName targetName)
   {
      // Key example: name "Foo" with culture "de" becomes "de.foo.dll"; a neutral culture gives
      // just "foo.dll".
      string name = targetName.Name.ToLowerInvariant() + ".dll";

      if (targetName.CultureInfo != null && !string.IsNullOrEmpty(targetName.CultureInfo.Name))
      {
         name = string.Format("{0}.{1}", targetName.CultureInfo.Name, name);
      }

      byte[] assemblyBytes;
      using (Stream resourceStream = getMappedResourceStream(resourceNames, name))
      {
         // A missing map entry yields a null stream, and the resolver then reports failure.
         if (resourceStream == null) return null;
         assemblyBytes = ReadStreamToEnd(resourceStream);
      }

      Stream symbols = getMappedResourceStream(symbolNames, name);
      try
      {
         if (symbols != null)
         {
            byte[] symbolBytes = ReadStreamToEnd(symbols);

            return Assembly.Load(assemblyBytes, symbolBytes);
         }
      }
      finally
      {
         // Disposed in finally so the symbol stream is closed even if Assembly.Load throws.
         symbols?.Dispose();
      }

      return Assembly.Load(assemblyBytes);
   }

   public static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
   {
      lock (failedNamesLock)
      {
         // Fast exit for names that already failed once.
         if (failedNames.ContainsKey(e.Name))
         {
            return null;
         }
      }

      AssemblyName dependentName = new AssemblyName(e.Name);
      Assembly resolvedAssembly = getLoadedAssembly(dependentName);

      if (resolvedAssembly != null)
      {
         return resolvedAssembly;
      }


      resolvedAssembly = resolveEmbeddedAssemblies(embeddedResources, embeddedSymbols, dependentName);
      if (resolvedAssembly == null)
      {
         lock (failedNamesLock)
         {
            // Recorded before the Retargetable fallback, because Assembly.Load can raise
            // AssemblyResolve again for the same name; the cached entry then makes that nested
            // call return null instead of recursing.
            failedNames[e.Name] = true;
         }

         if ((dependentName.Flags & AssemblyNameFlags.Retargetable) != 0)
         {
            resolvedAssembly = Assembly.Load(dependentName);
         }
      }

      return resolvedAssembly;
   }

   /// <summary>
   /// 0 until the handler is attached, 1 afterwards.
   /// </summary>
   private static int handlerAttached = 0;

   public static void RegisterAssemblyResolver()
   {
      // Interlocked.Exchange lets only the first caller attach the handler, even when calls run
      // concurrently.
      if (System.Threading.Interlocked.Exchange(ref handlerAttached, 1) == 1) return;

      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
   }
}
