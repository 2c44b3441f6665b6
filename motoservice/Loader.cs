using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IMoto;
using TorneTo;

namespace MotoService
{
	/// <summary>
	/// The program's loader. An interface resolves to a TorneTo wrapper that implements it, bound to
	/// the class it wraps in the assembly named by its DefaultAssemblyName (loaded from the program
	/// folder); else to a class that implements it in this program or a plug-in assembly. What
	/// cannot be resolved gives null. Static wrappers and the program's services are shared; the
	/// caches, CSV files, download requests and clients that links create with new*() are new
	/// every time.
	/// </summary>
	public class Loader : ILoader
	{
		private static string TAG { get { return "MotoService.Loader"; } }

		/// <summary>
		/// The plug-in assemblies searched for a class that implements an interface.
		/// </summary>
		public static readonly List<string> PlugIns = new List<string> { "motoservice", "motoutil", "CyvaTec", "PelvoMex", "torredex", "CfcNexTest" };

		private static readonly List<Type> newEveryTime = new List<Type> { typeof(ICache), typeof(ITimedCache), typeof(ICsvFile), typeof(IDownloadRequest), typeof(ICommServerClient), typeof(ICitUser) };

		private readonly string folder;
		private readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();

		public Loader(string folder)
		{
			this.folder = folder;
		}

		public T LoadInterface<T>()
		{
			return (T)Load(typeof(T), null);
		}

		public T LoadInterface<T>(string assemblyName)
		{
			return (T)Load(typeof(T), assemblyName);
		}

		public List<T> LoadInterfaces<T>(List<string> assemblyNames)
		{
			return assemblyNames.Select(name => LoadInterface<T>(name)).Where(loaded => loaded != null).ToList();
		}

		public object UnWrap(object wrapper)
		{
			IWrapper w = wrapper as IWrapper;
			return w != null ? w.UnWrap() : wrapper;
		}

		/// <summary>
		/// The named assembly of the program folder (.dll, else .exe), loaded once.
		/// </summary>
		public Assembly LoadAssembly(string name)
		{
			Assembly assembly;
			if (!assemblies.TryGetValue(name, out assembly))
			{
				assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
				if (assembly == null)
				{
					string path = new[] { ".dll", ".exe" }.Select(extension => Path.Combine(folder, name + extension)).FirstOrDefault(System.IO.File.Exists);
					assembly = path != null ? Wrapper.DllLoad(path) : null;
				}
				assemblies[name] = assembly;
			}
			return assembly;
		}

		private object Load(Type type, string assemblyName)
		{
			lock (shared)
			{
				object loaded;
				if (assemblyName == null && shared.TryGetValue(type, out loaded))
				{
					return loaded;
				}
				loaded = assemblyName == null ? FromWrapper(type) ?? FromPlugIns(type, PlugIns) : FromPlugIns(type, new List<string> { assemblyName });
				bool share = !newEveryTime.Contains(type) && (!(loaded is IWrapper) || ((IWrapper)loaded).IsStatic);
				if (assemblyName == null && loaded != null && share)
				{
					shared[type] = loaded;
				}
				return loaded;
			}
		}

		/// <summary>
		/// The wrapper of TorneTo for the interface (the one implementing the fewest interfaces, so
		/// ITestSet gives TestSetWrapper and not a test set that also measures power), bound to its
		/// class in its default assembly.
		/// </summary>
		private object FromWrapper(Type type)
		{
			Type wrapperType = Types(typeof(Wrapper).Assembly)
				.Where(t => typeof(Wrapper).IsAssignableFrom(t) && !t.IsAbstract && type.IsAssignableFrom(t))
				.OrderBy(t => t.GetInterfaces().Length)
				.FirstOrDefault();
			if (wrapperType == null)
			{
				return null;
			}
			Wrapper wrapper = (Wrapper)Activator.CreateInstance(wrapperType);
			if (string.IsNullOrEmpty(wrapper.DefaultAssemblyName))
			{
				return null;
			}
			Assembly assembly = LoadAssembly(wrapper.DefaultAssemblyName);
			if (assembly == null || !wrapper.Verify(assembly))
			{
				Console.Error.WriteLine("{0}: no class for {1} in {2}", TAG, wrapperType.Name, wrapper.DefaultAssemblyName);
				return null;
			}
			wrapper.LoadFrom(assembly);
			return wrapper;
		}

		/// <summary>
		/// A new instance of the first class of the named assemblies that implements the interface.
		/// </summary>
		private object FromPlugIns(Type type, List<string> assemblyNames)
		{
			foreach (string name in assemblyNames)
			{
				Assembly assembly = LoadAssembly(name);
				if (assembly == null)
				{
					continue;
				}
				Type found = Types(assembly).FirstOrDefault(t => type.IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
				if (found != null)
				{
					return Activator.CreateInstance(found, true);
				}
			}
			return null;
		}

		private static IEnumerable<Type> Types(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}
	}
}
