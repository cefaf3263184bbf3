using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace App.Core
{
	internal partial class PluginLoader
	{
		/// <summary>
		/// Full names of the concrete classes in the plug-in assembly that implement T.
		/// </summary>
		internal List<string> GetTypeNamesFromAssembly<T>()
		{
			return PluginAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetInterfaces().Any(i => i.FullName == typeof(T).FullName)).Select(t => t.FullName).ToList();
		}
	}

	public static partial class PluginManager
	{
		/// <summary>
		/// The methods of the instance's type that carry the attribute T.
		/// </summary>
		public static IEnumerable<MethodInfo> GetMethodsWithAttribute<T>(object instance) where T : Attribute
		{
			return instance.GetType().GetMethods().Where(m => m.CustomAttributes.Any(a => a.AttributeType == typeof(T)));
		}

		/// <summary>
		/// Asks the plug-ins hooked on a port, address or register for a read; true when one answered.
		/// </summary>
		public static bool Read(List<PluginInfo> hooks, int address, ref int value)
		{
			foreach (var hook in hooks)
			{
				bool isvalid;
				byte b = hook.Instance.Read(hook.Access, address, hook.Id, out isvalid);
				if (isvalid)
				{
					value = b;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hands a write to the plug-ins hooked on it; true when one took it over.
		/// </summary>
		public static bool Write(List<PluginInfo> hooks, int address, byte value)
		{
			foreach (var hook in hooks)
			{
				if (hook.Instance.Write(hook.Access, address, hook.Id, value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Hands a key command (such as "c-s-f") to the plug-ins hooked on it; true when one took it.
		/// </summary>
		public static bool KeyPressed(string command)
		{
			List<PluginInfo> hooks;
			if (!global::Globals.KeyHooks.TryGetValue(NormalizeCommand(command), out hooks))
			{
				return false;
			}
			foreach (var hook in hooks)
			{
				if (hook.Instance.KeyPressed(hook.Id))
				{
					return true;
				}
			}
			return false;
		}
	}
}
