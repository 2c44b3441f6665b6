using System.Collections.Generic;
using System.Reflection;

namespace IMoto
{
	/// <summary>
	/// A plug-in's link to the host: the host hands it the loader that serves every other interface.
	/// </summary>
	public interface IMoto
	{
		void SetStatic(ILoader loader);
	}

	/// <summary>
	/// Resolves an interface to an object that implements it, from the host or from a named assembly.
	/// </summary>
	public interface ILoader
	{
		T LoadInterface<T>();
		T LoadInterface<T>(string assemblyName);
		List<T> LoadInterfaces<T>(List<string> assemblyNames);
		object UnWrap(object wrapper);
	}

	/// <summary>
	/// An adapter that implements an interface by forwarding to an object found by name.
	/// </summary>
	public interface IWrapper
	{
		void LoadFrom(Assembly assembly);
		void LoadFrom(object obj);
		object UnWrap();
		bool Verify(Assembly assembly);
		string DefaultAssemblyName { get; }
		bool IsStatic { get; set; }
	}

	/// <summary>
	/// Polled by IThread.Wait until it returns the awaited value.
	/// </summary>
	public delegate T Checker<T>();

	/// <summary>
	/// Sets the text of the control it was made for.
	/// </summary>
	public delegate void ProcessUpdate(string text);

	/// <summary>
	/// Receives the result of each step a recipe runs.
	/// </summary>
	public delegate void StepResultCallback(StepInfo stepInfo, StepResult result);

	/// <summary>
	/// Receives each named value a recipe step logs.
	/// </summary>
	public delegate void DataCallback(string name, string value);
}
