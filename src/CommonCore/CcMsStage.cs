/*
 * Builds an MsStage object of the data assembly from a list of reaction wrappers. LoadType loads
 * CcScanEventBuilder, which publishes the MsStage type, resolves IReaction, and then finds a
 * one-argument MsStage constructor that takes the reactions as a List, IList or IEnumerable of
 * IReaction. The instance constructor unwraps each reaction, copies them into a List of IReaction
 * and invokes that constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Brimerel.Prometheus.IoWrapper.CommonCore
{
    class CcMsStage : IwMsStage
    {
        #region Class members

        /// <summary>
        /// Set after the first default load succeeds; it guards only the parameterless LoadType.
        /// </summary>
        private static Assembly m_asm;

        internal static Type Type_IReaction { get; set; }

        static ConstructorInfo m_ctor;

        internal static void LoadType(Assembly data, Assembly writer, Assembly reader)
        {
            // Must run first, because Type_MsStage, read below, is set by it.
            CcScanEventBuilder.LoadType(data, writer, reader);

            Type_IReaction = AssemblyHelper.GetAssemblyType(data, AssemblyHelper.NwDataName + ".Business.IReaction");
            Type type = CcScanEventBuilder.Type_MsStage;

            // Tried in the order List, IList, IEnumerable. The List built by the instance
            // constructor fits whichever of them is found.
            m_ctor = type.GetConstructor(new Type[] { typeof(List<>).MakeGenericType(new Type[] { Type_IReaction })});
            if (m_ctor == null)
                m_ctor = type.GetConstructor(new Type[] { typeof(IList<>).MakeGenericType(new Type[] { Type_IReaction }) });
            if (m_ctor == null)
                m_ctor = type.GetConstructor(new Type[] { typeof(IEnumerable<>).MakeGenericType(new Type[] { Type_IReaction }) });

            if (m_ctor == null)
                throw new ReflectionTypeLoadException(new Type[0], new Exception[0], "Error loading all properties of MsStage from " + data.GetName());
        }

        internal static void LoadType()
        {
            if (m_asm == null)
            {
                Assembly nwAsm = AssemblyHelper.NwDataAssembly;

                LoadType(nwAsm, AssemblyHelper.NwWriterAssembly, AssemblyHelper.NwReaderAssembly);

                m_asm = nwAsm;
            }
        }

        #endregion

        #region Instance members

        object m_msStage;

        internal CcMsStage(List<CcMsReaction> reactions)
        {
            LoadType();

            Array ra = null;
            if (reactions != null)
            {
                // The element type must be IReaction so that the typed List can be filled from the
                // array. For example, 2 reactions give a 2-element array that holds their
                // unwrapped objects in the same order.
                ra = Array.CreateInstance(CcMsStage.Type_IReaction, reactions.Count);
                for (int i = 0; i < reactions.Count; i++)
                    ra.SetValue(reactions[i].GetObject(), i);
            }

            // Uses the List collection constructor, which copies the array's elements into a new
            // list of the runtime IReaction type.
            object la = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { Type_IReaction }), 
                new object[] { ra });

            // Debug Hilfe: Aufruf von Konstruktoren verfolgen
            if (DebugMsg.Collecting)
                DebugMsg.Msg("Creating CcMsStage(...)");

            m_msStage = m_ctor.Invoke(new object[] { la });
        }

        // has to be used only within this assembly to get underlying MsStage
        public object GetObject()
        {
            if (DebugMsg.Collecting)
                DebugMsg.Msg("CcMsStage content ACCESS");

            return m_msStage;
        }

        #endregion
    }
}
