/*
 * Supplies the reflection machinery behind every wrapper: a subclass names a target type, LoadFrom
 * either searches an assembly for a type with that name or adopts an existing object, and subclass
 * methods call Invoke to run a public method of that type by name. A candidate type is accepted
 * only if it exposes, by name, every method of the interfaces the concrete wrapper implements
 * other than IWrapper. Invoke picks the first public method with the requested name and argument
 * count, closes it over a type argument when one is given, and rethrows the target's own exception
 * rather than the reflection wrapper around it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IMoto;

namespace TorneTo
{
	public abstract class Wrapper : IWrapper
	{
		private Assembly assembly;
		protected string WrappedTypeName { get; set; }
		protected Type WrappedType { get; set; }
		protected object WrappedObject { get; set; }
		public string DefaultAssemblyName { get; protected set; }
		public bool IsStatic { get; set; }

		protected delegate Wrapper WrapperCreator(object unwrapped);

		public Wrapper()
		{
			assembly = null;
			WrappedTypeName = string.Empty;
			WrappedType = null;
			WrappedObject = null;
			DefaultAssemblyName = string.Empty;
			IsStatic = false;
		}

		public virtual void LoadFrom(Assembly assembly)
		{
			// If no type passes, WrappedType becomes null and CreateObject returns null, leaving
			// nothing to invoke on.
			WrappedType = FindVerifiedType(assembly);
			WrappedObject = CreateObject();
		}

		public virtual void LoadFrom( object obj )
		{
			// The object's own runtime type replaces any name the subclass set, so no name
			// filtering applies on this path, only the method-name check below.
			WrappedObject = obj;
			WrappedType = WrappedObject.GetType();
			assembly = Assembly.GetAssembly(WrappedType);
			WrappedTypeName = WrappedType.Name;

			if( ! Verify(WrappedType) )
			{
				throw new NotSupportedException(string.Format("Type not supported for wrapper: {0}", WrappedType.Name));
			}
		}

		public static Assembly DllLoad(string dllPath)
		{
			return Assembly.LoadFrom(dllPath);
		}

		public object UnWrap()
		{
			return WrappedObject;
		}

		public bool Verify( Assembly assembly )
		{
			return FindVerifiedType(assembly) != null;
		}

		protected virtual Type FindVerifiedType( Assembly assembly )
		{
			foreach( Type type in assembly.GetTypes() )
			{
				// The comparison uses the simple type name in lower case, so "File" matches a type
				// called file in any namespace; an empty WrappedTypeName lets every type through
				// to Verify.
				if (WrappedTypeName != string.Empty && type.Name.ToLowerInvariant() != WrappedTypeName.ToLowerInvariant())
				{
					continue;
				}

				if( Verify(type) )
				{
					return type;
				}
			}

			return null;
		}

		protected virtual bool Verify( Type type )
		{
			// Interfaces and other types that are neither classes nor structs are rejected.
			if( type.IsClass == false && type.IsValueType == false )
			{
				return false;
			}

			List<string> availableMethods = new List<string>();
			foreach( MethodInfo method in type.GetMethods() )
			{
				if( method.IsPublic )
				{
					availableMethods.Add( method.Name );
				}
			}

			// Only names are compared, not parameter lists, so a same-named method with a
			// different signature still satisfies the check.
			foreach( string methodName in WrappedMethods )
			{
				if( availableMethods.Contains(methodName) == false )
				{
					return false;
				}
			}

			return true;
		}

		protected object CreateObject()
		{
			try
			{
				if( WrappedType != null )
				{
					return Activator.CreateInstance(WrappedType);
				}
				else
				{
					return null;
				}
			}
			catch( TargetInvocationException e )
			{
				// Rethrowing the inner exception gives callers the constructor's own error instead
				// of TargetInvocationException; PreserveStackTrace first keeps its original trace.
				PreserveStackTrace(e.InnerException);
				throw e.InnerException;
			}
		}

		protected object Invoke(string methodName)
		{
			// The cast selects the object[] overload; a null array means zero arguments and
			// matches only parameterless methods.
			return Invoke(methodName, (object[])null);
		}
		protected object Invoke(string methodName, object arg)
		{
			return Invoke(methodName, new object[] { arg } );
		}
		/// <summary>
		/// With checking off, the single argument goes down the count-only Invoke path; with it on,
		/// the exact-type lookup below is used.
		/// </summary>
		protected object InvokeMethodWithParameterTypeCheck(string methodName, object arg, bool checkParameterType )
		{
			object[] args = { arg };
			if (checkParameterType)
			{
				return InvokeMethodWithParameterTypeCheck(methodName, args, checkParameterType);
			}
			else
			{
				return Invoke( methodName, arg );
			}
		}
		protected object InvokeMethodWithParameterTypeCheck(string methodName, object[] args, bool checkParameterType)
		{
			MethodInfo methodInfo = FindMethod(methodName, args, checkParameterType);
			if (methodInfo != null)
			{
				try
				{
					return methodInfo.Invoke(WrappedObject, args);
				}
				catch (TargetInvocationException e)
				{
					PreserveStackTrace(e.InnerException);
					throw e.InnerException;
				}
			}
			else
			{
				throw new MethodAccessException(string.Format("Could not find method to invoke: {0}", methodName));
			}
		}

		private MethodInfo FindMethod(string methodName, object[] args, bool checkParameterType )
		{
			int argsLength = 0;
			if( args != null )
			{
				argsLength = args.Length;
			}

			foreach( MethodInfo method in WrappedType.GetMethods() )
			{
				if( method.IsPublic == false                                 // Only find public methods
				||  method.Name != methodName                               // Name matches
				||  (method.GetParameters().Count() != argsLength) )        // Parameter count matches
				{
					continue;
				}

				var parameters = method.GetParameters();
				var parameterCount = parameters.Length;

				//	Iterate through this method's parameter types to see if they all match with given arguments
				int i;
				for (i = 0; i < parameterCount; i++)
				{
					// Runtime types must equal parameter types exactly: a MemoryStream argument
					// does not match a Stream parameter, and a boxed int matches only an Int32
					// parameter.
					if (parameters[i].ParameterType != args[i].GetType())
					{
						break;
					}
				}

				if (i == parameterCount)
				{
					return method;
				}
			}

			return null;
		}

		protected object Invoke(string methodName, object arg1, object arg2)
		{
			return Invoke(methodName, new object[] { arg1, arg2 } );
		}
		protected object Invoke(string methodName, object arg1, object arg2, object arg3)
		{
			return Invoke(methodName, new object[] { arg1, arg2, arg3 } );
		}
		protected object Invoke(string methodName, object arg1, object arg2, object arg3, object arg4 )
		{
			return Invoke(methodName, new object[] { arg1, arg2, arg3, arg4 } );
		}
		protected object Invoke(string methodName, object arg1, object arg2, object arg3, object arg4, object arg5 )
		{
			return Invoke(methodName, new object[] { arg1, arg2, arg3, arg4, arg5 } );
		}
		protected object Invoke(string methodName, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6 )
		{
			return Invoke(methodName, new object[] { arg1, arg2, arg3, arg4, arg5, arg6 } );
		}
		protected object Invoke(string methodName, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6, object arg7 )
		{
			return Invoke(methodName, new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7 } );
		}
		protected object Invoke(string methodName, object[] args)
		{
			return Invoke(methodName, args, null);
		}
		protected object Invoke(string methodName, object[] args, Type genericType )
		{
			int argsLength = 0;
			if( args != null )
			{
				argsLength = args.Length;
			}

			// Only name and parameter count decide the match; argument types are not examined
			// here.
			MethodInfo methodInfo = FindMethod(methodName, argsLength);
			if( methodInfo != null )
			{
				try
				{
					if( genericType != null )
					{
						// MakeGenericMethod gets exactly one type argument, so the found method
						// must be a generic definition with one type parameter.
						methodInfo = methodInfo.MakeGenericMethod( new Type[] { genericType } );
					}
					return methodInfo.Invoke(WrappedObject, args);
				}
				catch( TargetInvocationException e )
				{
					PreserveStackTrace(e.InnerException);
					throw e.InnerException;
				}
			}
			else
			{
				throw new MethodAccessException(string.Format("Could not find method to invoke: {0}", methodName));
			}
		}

		protected MethodInfo FindMethod(string methodName, int parameterCount )
		{
			foreach( MethodInfo method in WrappedType.GetMethods() )
			{
				if( method.IsPublic == false
				||  method.Name != methodName
				||  method.GetParameters().Count() != parameterCount )
				{
					continue;
				}

				// Returns the first match in the order GetMethods yields.
				return method;
			}

			return null;
		}

		public List<string> WrappedMethods
		{
			get
			{
				List<string> methods = new List<string>();

				// GetInterfaces on the concrete subclass includes every interface it implements,
				// such as IDisposable on LogWrapper, so those method names are required of the
				// target too.
				foreach( Type iface in GetType().GetInterfaces() )
				{
					if( iface == typeof(IWrapper) )
					{
						continue;
					}

					// Interface property accessors come back as get_ and set_ methods, so they
					// join the required names.
					foreach( MethodInfo method in iface.GetMethods() )
					{
						methods.Add( method.Name );
					}
				}

				return methods;
			}
		}

		public override string ToString()
		{
			// ToString, GetHashCode and Equals are forwarded, so the wrapper's text, hash and
			// equality follow the wrapped object's.
			return (string)this.Invoke("ToString");
		}

		public override int GetHashCode()
		{
			return (int)Invoke("GetHashCode");
		}

		public override bool Equals(object obj)
		{
			// A wrapper argument is unwrapped first, so comparing two wrappers compares their
			// wrapped objects.
			Wrapper other = obj as Wrapper;
			return (bool)Invoke("Equals", other != null ? other.UnWrap() : obj);
		}

		private static void PreserveStackTrace(Exception e)
		{
			// Round-trips the exception through its own serialization data in a cross-app-domain
			// context, so its current stack trace is kept as a remote trace and survives the throw
			// that follows.
			var ctx = new StreamingContext(StreamingContextStates.CrossAppDomain);
			var mgr = new ObjectManager(null, ctx);
			var si = new SerializationInfo(e.GetType(), new FormatterConverter());

			e.GetObjectData(si, ctx);
			mgr.RegisterObject(e, 1, si); // prepare for SetObjectData
			mgr.DoFixups(); // ObjectManager calls SetObjectData
		}
	}
}
