/*
 * Loads add-ins from a given set of assemblies. The constructor caches each assembly's exported
 * types in a list kept index-parallel to the assembly list, then creates one instance of each
 * exported, non-abstract type that implements IAddin. The accessors hand out these lists by index
 * or whole, and AddIAddin lets callers register further add-ins.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Resources;
using System.Windows;

namespace Galvavio.Silverlight
{
    public class PluginsHandler
    {
        /// <summary>
        /// Entry i holds the exported types of m_assemblyList[i]; that pairing holds only while the
        /// assembly list is not changed after construction, including through the reference
        /// GetAllAvailableAssembly returns.
        /// </summary>
        private List<Type[]> m_exportedTypes = new List<Type[]>();
        private List<Assembly> m_assemblyList = new List<Assembly>();
        private List<IAddin> m_iAddinList = new List<IAddin>();

        public PluginsHandler(List<Assembly> assemblyList)
        {
            // Keeps the caller's list reference, not a copy, so later changes the caller makes to
            // that list also change this handler's view.
            m_assemblyList = assemblyList;
            foreach (Assembly assembly in m_assemblyList)
            {
                m_exportedTypes.Add(assembly.GetExportedTypes());
            }

            foreach (Assembly assembly in m_assemblyList)
            {
                Type[] exportedTypes = assembly.GetExportedTypes();
                foreach (Type exportedType in exportedTypes)
                {
                    Type[] interfaces = exportedType.GetInterfaces();
                    foreach (Type iterfaceType in interfaces)
                    {
                        // Every exported class whose interfaces include IAddin is instantiated,
                        // except abstract ones and interfaces, which have no instances.
                        // Activator.CreateInstance throws for a type that has no public
                        // parameterless constructor.
                        if (iterfaceType == typeof(IAddin) && !exportedType.IsAbstract)
                        {
                            IAddin addinObj = (IAddin)Activator.CreateInstance(exportedType);
                            m_iAddinList.Add(addinObj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the assembly's position in m_assemblyList and returns the cached array at the same
        /// index, or an empty array when the assembly isn't in the list.
        /// </summary>
        public Type[] GetExportedTypesForAssembly(Assembly assembly)
        {
            if (m_assemblyList.IndexOf(assembly) != -1)
            {
                return m_exportedTypes[m_assemblyList.IndexOf(assembly)];
            }
            else 
            {
                return new Type[0];
            }
        }

        /// <summary>
        /// The index is not checked, so a value outside 0..Count-1 makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Type[] GetExportedTypesByIdx(int idx)
        {
            return m_exportedTypes[idx];
        }

        public Assembly GetAssemblyByIdx(int idx)
        {
            return m_assemblyList[idx];
        }

        public List<Assembly> GetAllAvailableAssembly()
        {
            return m_assemblyList;
        }

        public List<Type[]> GetAllExportedTypes()
        {
            return m_exportedTypes;
        }

        public List<IAddin> GetIAddinList()
        {
            return m_iAddinList;
        }

        /// <summary>
        /// Appends without a duplicate check, so the same add-in can be listed more than once.
        /// </summary>
        public void AddIAddin(IAddin addin)
        {
            m_iAddinList.Add(addin);
        }
    }
}
