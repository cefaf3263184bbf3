/*
 * Loads add-in assemblies from a folder, records their attributed functions, and files the I/O,
 * memory, execute, next-register and key hooks they report into the tables in Globals.
 * LoadDirectory drives the flow: it builds the plugins list, registers each loaded instance's
 * functions, then calls RegisterPorts to fill the hook tables. The plugins list is shared by the
 * OS tick, tick, quit and reset broadcasts, which do nothing until LoadDirectory has set it. The
 * functions list exists from the start, grows with each RegisterFunctions call, and is searched by
 * name in InvokeFunction.
 */
using Plugin;
using Decoding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.IO.Ports;

namespace App.Core
{
    public static partial class PluginManager
    {
        /// <summary>
        /// Null until LoadDirectory runs; it then holds the loaders in the order GetFiles returned
        /// their files, which is the order every broadcast method calls them in.
        /// </summary>
        private static List<PluginLoader> plugins;

        /// <summary>
        /// Turns each method of instance that carries Function into a PluginEntry appended to
        /// functions. Nothing is deduplicated, so registering the same instance twice yields two
        /// entries with each name, and InvokeFunction only ever reaches the first.
        /// </summary>
        public static void RegisterFunctions(object instance)
        {
            foreach (var method in GetMethodsWithAttribute<Function>(instance))
            {
                PluginEntry entry = null;
                // If a method carries more than one Function attribute, the loop overwrites entry
                // each time, so the last one wins.
                foreach (var attribute in method.CustomAttributes)
                {
                    if (attribute.AttributeType == typeof(Function))
                    {
                        // The constructor arguments are read by position as name, title and tag; a
                        // non-string value in one of these slots throws InvalidCastException.
                        string name = (string)attribute.ConstructorArguments[0].Value;
                        string title = (string)attribute.ConstructorArguments[1].Value;
                        string tag = (string)attribute.ConstructorArguments[2].Value;

                        entry = new PluginEntry(name, title, tag, method, instance);
                    }
                }
                if (entry != null)
                {
                    functions.Add(entry);
                }
            }
        }

        /// <summary>
        /// Replaces the plugins list with a new one on each call. A relative path is resolved
        /// against Emulator.exePath, because GetFiles runs after the current directory has been
        /// switched.
        /// </summary>
        public static void LoadDirectory(string path)
        {
            plugins = new List<PluginLoader>();
            string previousDirectory = StringDecryptor.Text69();
            // If reading or setting the current directory throws, the error is logged and loading
            // goes on in whatever directory is current.
            try
            {
                previousDirectory = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Emulator.exePath;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(StringDecryptor.CurrentDirectoryErrorLog() + ex.Message);
                Logger.Flush();
            }
            foreach (var file in System.IO.Directory.GetFiles(path, StringDecryptor.PluginFilePattern()))
            {
                // Each file has its own try, so one failing assembly is logged with its path and
                // skipped while the remaining files still load.
                try
                {
                    PluginLoader loader = new PluginLoader();
                    if (loader.LoadAssembly(file))
                    {
                        plugins.Add(loader);
                        // Functions are registered only for add-ins that loaded, using the same
                        // instance that receives the OS tick, tick, quit and reset calls.
                        RegisterFunctions(loader.PluginInstance);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(file + ": " + ex.Message);
                    Logger.Flush();
                }
            }


            // Reset current directory
            Environment.CurrentDirectory = previousDirectory;

            // Hooks are filed only after every file has been tried, and they come from all loaders
            // in the list at once.
            RegisterPorts();
        }

        /// <summary>
        /// Orders characters by their UTF-16 code, so "zk" and "kz" both give "kz".
        /// </summary>
        private static string SortCharacters(string text)
        {
            char[] characters = text.ToArray();
            Array.Sort(characters);
            return new string(characters);
        }

        /// <summary>
        /// Builds a lookup key that matches however the modifiers were ordered. The text is
        /// lowercased, the first occurrence of each of the three modifier prefixes is cut out, the
        /// remaining characters are sorted, and the prefixes that were found are put back in the
        /// fixed order ctrl, shift, alt. An absent modifier contributes the Text69 value instead.
        /// Sorting covers the whole remainder, so a multi-character key name is reordered too: "f1"
        /// becomes "1f". KeyHooks is keyed in this form, so a lookup only matches text passed
        /// through this same routine.
        /// </summary>
        public static string NormalizeCommand(string command)
        {
            //
            // This routine sorts all combinations of modifier commands so that things like c-s-f will be found.
            //
            command = command.ToLower();
            string ctrl = StringDecryptor.Text69();
            string shift = StringDecryptor.Text69();
            string alt = StringDecryptor.Text69();
            // Ctrl is cut out before shift is searched for, so the shift index is taken in the
            // already shortened text, and likewise for alt.
            int index = command.IndexOf(StringDecryptor.CtrlPrefix());
            if (index >= 0) //ctrl found
            {
                ctrl = StringDecryptor.CtrlPrefix();
                command = command.Remove(index, ctrl.Length);
            }
            index = command.IndexOf(StringDecryptor.ShiftPrefix());
            if (index >= 0) // shift found
            {
                shift = StringDecryptor.ShiftPrefix();
                command = command.Remove(index, shift.Length);
            }
            index = command.IndexOf(StringDecryptor.AltPrefix());
            if (index >= 0) // alt found
            {
                alt = StringDecryptor.AltPrefix();
                command = command.Remove(index, alt.Length);
            }

            command = SortCharacters(command);
            return ctrl + shift + alt + command;
        }

        /// <summary>
        /// Iterates plugins without a null check, so LoadDirectory must have set the list first.
        /// For each hook a loader reports, it builds a PluginInfo and adds it to the list for that
        /// address in the table chosen by io.Type. Table slots start null and get a list on first
        /// use. A type that no case matches is dropped.
        /// </summary>
        public static void RegisterPorts()
        {
            //
            // Fill up the I/O Hash tables
            //
            foreach (var plugin in plugins)
            {
                if (plugin == null)
                {
                    continue;
                }
                var ports = plugin.GetIoPorts();
                if (ports != null)
                {
                    foreach (var io in ports)
                    {
                        PluginInfo info = new PluginInfo(io.Type, io.Port, io.CMD, plugin.PluginInstance, io.ID, io.Priority);

                        switch (io.Type)
                        {
                            case eAccess.Port_Write:
                            {
                                // Port, memory and execute addresses are masked to 16 bits, so
                                // 0x1243B lands in slot 0x243B.
                                var list = Globals.PortWriteHooks[io.Port & 65535];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.PortWriteHooks[io.Port & 65535] = list;
                                }
                                list.Add(info);
                                // Each list is sorted after every add, so it stays in the order
                                // PluginInfo's comparison defines: by priority.
                                list.Sort();
                                break;
                            }

                            case eAccess.Port_Read:
                            {
                                var list = Globals.PortReadHooks[io.Port & 65535];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.PortReadHooks[io.Port & 65535] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.Memory_Write:
                            {
                                var list = Globals.MemoryWriteHooks[io.Port & 65535];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.MemoryWriteHooks[io.Port & 65535] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.Memory_Read:
                            {
                                var list = Globals.MemoryReadHooks[io.Port & 65535];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.MemoryReadHooks[io.Port & 65535] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.NextReg_Write:
                            {
                                // Next registers use only the low 8 bits: register 0x107 lands in
                                // slot 0x07.
                                var list = Globals.NextRegWriteHooks[io.Port & 255];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.NextRegWriteHooks[io.Port & 255] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.NextReg_Read:
                            {
                                var list = Globals.NextRegReadHooks[io.Port & 255];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.NextRegReadHooks[io.Port & 255] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.Memory_EXE:
                            {
                                var list = Globals.ExecuteHooks[io.Port & 65535];
                                if (list == null)
                                {
                                    list = new List<PluginInfo>();
                                    Globals.ExecuteHooks[io.Port & 65535] = list;
                                }
                                list.Add(info);
                                list.Sort();
                                break;
                            }

                            case eAccess.KeyPress:
                            {
                                // Key hooks are keyed by the normalized command, so the same keys
                                // with the modifiers written in any order share one list. A null
                                // CMD throws in ToLower.
                                string key = NormalizeCommand(io.CMD);
                                List<PluginInfo> list ;
                                if (!Globals.KeyHooks.TryGetValue(key,out list))
                                {
                                    list = new List<PluginInfo>();
                                    Globals.KeyHooks.Add(key,list);
                                }
                                list.Add(info);
                                list.Sort();
                                break;

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls every loader in load order; does nothing before LoadDirectory has set the list.
        /// </summary>
        public static void OsTickPlugins()
        {
            if (plugins == null)
            {
                return;
            }
            foreach (var plugin in plugins)
            {
                plugin.OsTickPlugin();
            }
        }

        /// <summary>
        /// Same order and same guard as the OS tick broadcast.
        /// </summary>
        public static void TickPlugins()
        {
            if (plugins == null)
            {
                return;
            }
            foreach (var plugin in plugins)
            {
                plugin.TickPlugin();
            }
        }

        /// <summary>
        /// Same order and same guard as the OS tick broadcast.
        /// </summary>
        public static void QuitPlugins()
        {
            if (plugins == null)
            {
                return;
            }
            foreach (var plugin in plugins)
            {
                plugin.QuitPlugin();
            }
        }

        public static void ResetPlugins()
        {
            if (plugins == null)
            {
                return;
            }
            foreach (var plugin in plugins)
            {
                // Reset is called directly on the add-in instance, not through the loader as the
                // other broadcasts are.
                plugin.PluginInstance.Reset();
            }
        }

        /// <summary>
        /// Calls the first registered function whose name matches exactly. When the method's return
        /// type name equals VoidTypeName, it is invoked and null is returned; otherwise Invoke's
        /// result is returned. An unknown name also returns null, so null alone can't tell a
        /// missing function from one that returned nothing. Exceptions thrown by the function reach
        /// the caller wrapped in TargetInvocationException, and a wrong argument count throws
        /// TargetParameterCountException.
        /// </summary>
        public static object InvokeFunction(string name, params object[] args)
        {
            foreach (var entry in functions)
            {
                if (entry.Name == name)
                {
                    if (entry.Method.ReturnType.Name == StringDecryptor.VoidTypeName())
                    {
                        entry.Method.Invoke(entry.Target, args);
                        return null;
                    }
                    return entry.Method.Invoke(entry.Target, args);
                }
            }
            return null;
        }
        /// <summary>
        /// Initialized at declaration, so functions can be registered and invoked before
        /// LoadDirectory has run.
        /// </summary>
        private static List<PluginEntry> functions = new List<PluginEntry>();
    }

    /// <summary>
    /// Record built by RegisterFunctions: Target is the instance Method is invoked on, and Name is
    /// the key InvokeFunction matches against.
    /// </summary>
    public class PluginEntry
    {
        public string Name;
        public string Title;
        public string Tag;
        public MethodInfo Method;
        public object Target;
        public PluginEntry(string name, string title, string tag, MethodInfo method, object target)
        {
            Name = name;
            Title = title;
            Tag = tag;
            Method = method;
            Target = target;
        }
    }
}
