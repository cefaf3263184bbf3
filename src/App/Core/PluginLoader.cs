using Plugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace App.Core
{
    //Supports plugins that are managed
    internal partial class PluginLoader
    {
        /// <summary>
        /// Holds one loaded managed plugin and its IO port claims.
        /// </summary>
        internal Assembly PluginAssembly;
        internal List<sIO> IoPorts;
        internal iPlugin PluginInstance;

        internal List<sIO> GetIoPorts() { return IoPorts; }

        internal void TickPlugin()
        {
            PluginInstance.Tick();
        }

        internal void OsTickPlugin()
        {
            PluginInstance.OSTick();
        }

        internal void QuitPlugin()
        {
            PluginInstance.Quit();
        }

        /// <summary>
        /// Creates every plugin type in the assembly. Each later one replaces PluginInstance and
        /// IoPorts, so only the last one stays registered.
        /// </summary>
        bool CreatePlugins()
        {
            //Get names of all types that inherit from iPlugin
            List<string> names = GetTypeNamesFromAssembly<iPlugin>();
            if (names.Count==0)
                return false;

            foreach (var n in names)
            {
                PluginInstance = (iPlugin)Activator.CreateInstance(PluginAssembly.GetType(n));
                if (PluginInstance != null)
                {
                    //Call Init passing in implementation of iCSpect for plugin to call back into
                    IoPorts = PluginInstance.Init(new PluginHost());
                }
            }

            return true;
        }

        //registers an already created object as the plugin
        public bool InitWith(object o)
        {
            PluginInstance = (iPlugin)o;

            //Call Init passing in implementation of iCSpect for plugin to call back into
            IoPorts = PluginInstance.Init(new PluginHost());

            return true;
        }


        /// <summary>
        /// Returns false for a missing file, a path already loaded, a non-PE or metadata-less file,
        /// no plugin type, or a failed load.
        /// </summary>
        internal bool LoadAssembly(string fileName)
        {
            if (!File.Exists(fileName))
                return false;

            //If it is already loaded then we have an assembly set up
            //This is then probably a reload request
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic == false)
                {
                    // A path that is already loaded is rejected rather than loaded a second time.
                    if (a.Location == fileName)
                        return false;
                }
            }

            //Load the file as a byte array, this ties up the byte array in an assembly but doesn't lock Windows file lock on it
            byte[] raw_assembly = File.ReadAllBytes(fileName);

            //PE header allows us to look at the .Net meta data in the byte[] containing the dll
            int offset = raw_assembly.Length < 0x40 ? -1 : BitConverter.ToInt32(raw_assembly, 0x3c);
            if (offset < 0 || offset > raw_assembly.Length - 4)
                return false;

            int magic = BitConverter.ToInt32(raw_assembly, offset);
            if (magic != 0x00004550)
            { // check the "PE\0\0" signature
                return false;
            }
            offset += 4;

            // skip the COFF header to reach the optional header
            int optionalHeaderOffset = offset + +2 + +14 + 4;

            var magic2 = BitConverter.ToInt16(raw_assembly, optionalHeaderOffset);
            // 0x10b marks a 32-bit PE; otherwise the 64-bit data directory offset is used.
            bool is32bitpe = (magic2 == 0x10b);

            int rvaTemp = optionalHeaderOffset + (is32bitpe ? 96 : 112);
            // Reads the CLR runtime header directory entry; a zero RVA means the file holds no
            // managed metadata.
            long rva = BitConverter.ToInt64(raw_assembly, rvaTemp + 112);
            if (rva == 0)
            {
                // no assembly meta data in this exe
                return false;
            }

            // The reflection-only load lets the plugin's types be inspected without running its
            // code. Referenced assemblies are loaded the same way so its interfaces resolve; ones
            // not found are skipped.
            PluginAssembly = Assembly.ReflectionOnlyLoad(raw_assembly);
            foreach (AssemblyName asm in PluginAssembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.ReflectionOnlyLoad(asm.FullName);
                }
                catch (FileNotFoundException)
                { }
            }

            // Does it implement our iPlugin type?
            bool found = false;
            foreach (var t in PluginAssembly.DefinedTypes)
            {
                foreach (var n in t.GetInterfaces())
                {
                    // Types are compared by full name because reflection-only types are not the
                    // same Type objects as the host's iPlugin.
                    if (n.FullName == typeof(iPlugin).FullName)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
            }
            if (!found)
                return false;

            try
            {
                //Load it as a real Assembly instead
                PluginAssembly = Assembly.Load(raw_assembly);

            }
            catch (Exception)
            {
                return false;
            }

            CreatePlugins();

            return true;

        }



    }
}
